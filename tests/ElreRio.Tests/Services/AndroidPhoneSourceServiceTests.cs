/*
 * Drives the phone source service against fakes on loopback. A FakePhone listener plays the
 * phone's side of the Link packet protocol, and VideoSink and AudioSink record what the service
 * hands them. Each Link test starts a session task first, then accepts the connection and feeds
 * packets, so the session runs alongside the test's writes and ends when a packet carries
 * EndOfStream or Error. The USB test replaces adb with a shell script and serves the device
 * sockets from a listener on the port that script records. The remaining tests call the service
 * with no session, to check refusals and the static endpoint checks.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

// The phone source's own rules, run against a phone played on loopback: a Link session from hello
// to the phone's end and the route it retains, its error path, the admission checks before any
// connect, and control ownership.
public sealed class AndroidPhoneSourceServiceTests
{
    [Fact]
    public async Task Link_StreamsFromHelloToEnd_ThenStopsAndTurnsTheRevision()
    {
        // The fake phone listens on a free loopback port from construction, so the service can
        // connect before the test calls accept. Disposing it closes both the client and the
        // listener.
        using var phone = new FakePhone();
        var video = new VideoSink();
        // Loopback is refused unless this switch is set, as the admission test shows, so every
        // Link test against the fake phone needs it.
        var source = new AndroidPhoneSourceService(video, null, null, null, null, false, null) { AllowPririliaLinkLoopbackForTesting = true };
        var states = new List<AndroidPhoneSourceState>();
        // States are collected from StatusChanged in order, so the final assertion checks the
        // sequence of transitions and not just the last state.
        source.StatusChanged += (_, status) => states.Add(status.State);
        var accepted = false;

        // The session task is started but not awaited: it waits on the phone, and the test must
        // accept and answer from the phone side before it can finish.
        var session = source.StartPririliaLinkWithProfileAsync("127.0.0.1", phone.Port, "123456", null, CancellationToken.None, onAccepted: () => accepted = true);
        var hello = await phone.AcceptAndReadHelloAsync();
        Assert.Contains("\"pairingCode\":\"123456\"", hello);
        // Read after the hello, while the session is live, so the later greater-than check proves
        // that ending the session moved the revision.
        var revisionWhileRunning = source.AIControlRevision;
        Assert.True(source.IsRunning);
        // The phone's hello gives the video size that the service passes to the sink's StartAsync,
        // here 1280 by 720.
        await phone.SendAsync(PririliaLinkPacketKind.ServerHello, PririliaLinkPacketFlags.None,
            """{"deviceName":"Pixel","platform":"android","width":1280,"height":720,"fps":30,"codec":"h264"}"""u8.ToArray());
        await phone.SendAsync(PririliaLinkPacketKind.VideoFrame, PririliaLinkPacketFlags.KeyFrame, [0, 0, 0, 1, 0x65]);
        // EndOfStream on this delta frame ends the session after the frame is delivered, so the
        // sink sees both frames, key then delta.
        await phone.SendAsync(PririliaLinkPacketKind.VideoFrame, PririliaLinkPacketFlags.EndOfStream, [0, 0, 0, 1, 0x41]);
        // The timeout keeps a stuck session from hanging the run; if it expires, the test fails.
        await session.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.True(accepted);
        Assert.Equal((1280, 720), video.Started);
        Assert.Equal(new[] { true, false }, video.KeyFrames);
        Assert.Equal(new[] { AndroidPhoneSourceState.Connecting, AndroidPhoneSourceState.WaitingForVideo, AndroidPhoneSourceState.Streaming, AndroidPhoneSourceState.Stopped }, states);
        Assert.False(source.IsRunning);
        Assert.True(source.AIControlRevision > revisionWhileRunning);
        Assert.False(source.CurrentConnectionMetrics.Connected);
        // The route outlives its connection for the hub, named by the phone, until it is cleared.
        var retained = Assert.IsType<PririliaLinkRetainedSession>(source.RetainedPririliaLinkSession);
        Assert.Equal(("Pixel", "127.0.0.1", phone.Port), (retained.DisplayName, retained.Host, retained.Port));
        // A generation one past the current one must not clear the route. Only the exact
        // generation clears it, which then leaves the retained session null.
        Assert.False(source.ClearRetainedPririliaLinkSession(retained.Generation + 1));
        Assert.True(source.ClearRetainedPririliaLinkSession(retained.Generation));
        Assert.Null(source.RetainedPririliaLinkSession);
    }

    [Fact]
    public async Task Link_PhoneErrorEndsTheSessionWithItsMessage()
    {
        using var phone = new FakePhone();
        var source = new AndroidPhoneSourceService(new VideoSink(), null, null, null, null, false, null) { AllowPririliaLinkLoopbackForTesting = true };

        // Only the client hello is read; the phone then answers with an Error packet instead of a
        // ServerHello.
        var session = source.StartPririliaLinkWithProfileAsync("127.0.0.1", phone.Port, "123456", null, CancellationToken.None);
        await phone.AcceptAndReadHelloAsync();
        await phone.SendAsync(PririliaLinkPacketKind.Error, PririliaLinkPacketFlags.None, "wrong pairing code"u8.ToArray());

        // The error packet's UTF-8 payload becomes both the faulted session's exception message
        // and the status detail.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => session.WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal("wrong pairing code", error.Message);
        Assert.Equal(AndroidPhoneSourceState.Error, source.CurrentStatus.State);
        Assert.Equal("wrong pairing code", source.CurrentStatus.Detail);
        Assert.False(source.IsRunning);
    }

    [Fact]
    public async Task Link_MetricsFollowTheConnection_FromHelloToItsEnd()
    {
        using var phone = new FakePhone();
        var source = new AndroidPhoneSourceService(new VideoSink(), null, null, null, null, false, null) { AllowPririliaLinkLoopbackForTesting = true };
        var snapshots = new List<PririliaLinkConnectionSnapshot>();
        // Every published snapshot is kept, so the test can check the whole sequence and not just
        // the final one.
        source.ConnectionMetricsChanged += (_, snapshot) => snapshots.Add(snapshot);

        var session = source.StartPririliaLinkWithProfileAsync("127.0.0.1", phone.Port, "123456", null, CancellationToken.None);
        await phone.AcceptAndReadHelloAsync();
        await phone.SendAsync(PririliaLinkPacketKind.ServerHello, PririliaLinkPacketFlags.None,
            """{"deviceName":"Pixel","platform":"android","width":1280,"height":720,"fps":30,"codec":"h264"}"""u8.ToArray());
        // One frame flagged both KeyFrame and EndOfStream moves the stage to Streaming and also
        // ends the connection.
        await phone.SendAsync(PririliaLinkPacketKind.VideoFrame, PririliaLinkPacketFlags.KeyFrame | PririliaLinkPacketFlags.EndOfStream, [0, 0, 0, 1, 0x65]);
        await session.WaitAsync(TimeSpan.FromSeconds(5));

        // One connection: its endpoint and generation on every snapshot, connected by the hello,
        // streaming once a frame arrives, and published disconnected when it ends.
        Assert.All(snapshots, s => Assert.Equal(($"127.0.0.1:{phone.Port}", snapshots[0].ConnectionGeneration), (s.PeerEndpoint, s.ConnectionGeneration)));
        var connected = snapshots.First(s => s.Connected);
        // The first connected snapshot already carries the platform and size from the phone's
        // hello, and with only a pairing code the security mode is PairingOnly.
        Assert.Equal(("android", 1280, 720, PririliaLinkSecurityMode.PairingOnly), (connected.PeerPlatform, connected.VideoWidth, connected.VideoHeight, connected.SecurityMode));
        Assert.Contains(snapshots, s => s.Connected && s.Stage == PririliaLinkSessionStage.Streaming);
        Assert.False(snapshots[^1].Connected);
        // This asserts the same instance, not just equal values: the last event and the current
        // property hold one snapshot object.
        Assert.Same(snapshots[^1], source.CurrentConnectionMetrics);
    }

    [Fact]
    public async Task Link_AudioSinkStartsForTheSentFormat_OnlyWhileAudioIsOn()
    {
        // Runs the same session twice, once with audio on and once with it off, each time with its
        // own phone, sink and source.
        foreach (var audioOn in new[] { true, false })
        {
            using var phone = new FakePhone();
            var audio = new AudioSink();
            var source = new AndroidPhoneSourceService(new VideoSink(), null, null, audio, null, false, null) { AllowPririliaLinkLoopbackForTesting = true };
            // Audio is switched before the session starts, so the setting is in force when the
            // first audio packet arrives.
            await source.SetAudioEnabledAsync(audioOn);

            var session = source.StartPririliaLinkWithProfileAsync("127.0.0.1", phone.Port, "123456", null, CancellationToken.None);
            await phone.AcceptAndReadHelloAsync();
            await phone.SendAsync(PririliaLinkPacketKind.AudioConfiguration, PririliaLinkPacketFlags.None,
                """{"sampleRate":48000,"bitsPerSample":16,"channels":2,"codec":"pcm_s16le"}"""u8.ToArray());
            // Four bytes are one 16-bit stereo frame. EndOfStream on it ends the session, so the
            // counts are final when the wait returns.
            await phone.SendAsync(PririliaLinkPacketKind.AudioFrame, PririliaLinkPacketFlags.EndOfStream, [1, 0, 2, 0]);
            await session.WaitAsync(TimeSpan.FromSeconds(5));

            // With audio on, the sink starts once with the format from the configuration packet
            // and gets one push. With audio off, neither the configuration nor the frame reaches
            // the sink.
            Assert.Equal(audioOn ? [(48000, 16, 2)] : [], audio.Starts);
            Assert.Equal(audioOn ? 1 : 0, audio.Pushes);
        }
    }

    [Fact]
    public async Task Link_IsRefusedBeforeAnyConnect()
    {
        // This source has no loopback switch and no access provider, so the first three calls are
        // judged on their address and code.
        var source = new AndroidPhoneSourceService(new VideoSink(), null, null, null, null, false, null);
        // A public address, a loopback address without the test switch, a five-digit code.
        await Assert.ThrowsAsync<ArgumentException>(() => source.StartPririliaLinkWithProfileAsync("8.8.8.8", 39871, "123456", null, CancellationToken.None));
        await Assert.ThrowsAsync<ArgumentException>(() => source.StartPririliaLinkWithProfileAsync("127.0.0.1", 39871, "123456", null, CancellationToken.None));
        // A private LAN address passes the address check, so this refusal comes from the
        // five-digit code.
        await Assert.ThrowsAsync<ArgumentException>(() => source.StartPririliaLinkWithProfileAsync("192.168.1.20", 39871, "12345", null, CancellationToken.None));
        // Address and code are both acceptable here, so the access provider returning false is
        // what raises UnauthorizedAccessException.
        var locked = new AndroidPhoneSourceService(new VideoSink(), null, null, null, null, false, null) { LinkAccessProvider = () => false };
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => locked.StartPririliaLinkWithProfileAsync("192.168.1.20", 39871, "123456", null, CancellationToken.None));
        // After all the refusals the service never ran and its status is still Stopped, so no
        // connect was attempted.
        Assert.False(source.IsRunning);
        Assert.Equal(AndroidPhoneSourceState.Stopped, source.CurrentStatus.State);
    }

    [Fact]
    public async Task Usb_StreamsFromTheDeviceServer_OwnsControl_ThenReleasesTheForward()
    {
        // adb is played by a script in the service's resource folder; the device server by a
        // listener on the port the script is asked to forward.
        if (OperatingSystem.IsWindows()) return;
        // The service looks for its tools in an Android folder under the test binaries. The test
        // creates that folder and deletes it in the finally block, along with the temp work folder
        // that holds the script's log and port file.
        var resources = Path.Combine(AppContext.BaseDirectory, "Android");
        var work = Directory.CreateTempSubdirectory("phone-usb-").FullName;
        Directory.CreateDirectory(resources);
        try
        {
            // An empty file is enough, because the fake adb never reads what is pushed.
            File.WriteAllText(Path.Combine(resources, "scrcpy-server"), "");
            var adb = Path.Combine(resources, "adb");
            // Each call's arguments are appended to adb.log. "devices -l" reports one device with
            // serial R58M. A forward call writes its fourth argument, minus "tcp:", to a temp file
            // and then renames it, so the test's poll never reads a half-written port. Any shell
            // call sleeps 30 seconds, which keeps that process running.
            File.WriteAllText(adb, $$"""
                #!/bin/bash
                echo "$*" >> '{{work}}/adb.log'
                case "$*" in
                  "devices -l") printf 'List of devices attached\nR58M device product:x model:Pixel_7 device:y transport_id:1\n';;
                  *" forward tcp:"*) echo "${4#tcp:}" > '{{work}}/port.tmp'; mv '{{work}}/port.tmp' '{{work}}/port';;
                  *" shell "*) exec sleep 30;;
                esac
                """);
            File.SetUnixFileMode(adb, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var video = new VideoSink();
            var source = new AndroidPhoneSourceService(video, null, null, null, null, false, null);
            var states = new List<AndroidPhoneSourceState>();
            // The handler locks because status events may come from the service's background work,
            // and the final check reads the list under the same lock.
            source.StatusChanged += (_, status) => { lock (states) states.Add(status.State); };
            var clipboard = new TaskCompletionSource<string>();
            source.ClipboardReceived += (_, text) => clipboard.TrySetResult(text);

            // Started without awaiting; the session runs until StopAsync below.
            var session = source.StartUsbAsync(null, PhoneSourceUsbQuality.Smooth, CancellationToken.None);
            var portFile = Path.Combine(work, "port");
            // Polls up to 250 times at 20 ms, about 5 seconds, for the port the service asked adb
            // to forward.
            for (var i = 0; i < 250 && !File.Exists(portFile); i++) await Task.Delay(20);
            // The test listens on the forwarded port itself, so the service's connections land
            // here.
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(File.ReadAllText(portFile).Trim()));
            listener.Start();
            try
            {
                // Three connections are accepted in order and used as video, audio and control.
                using var videoSocket = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
                using var audioSocket = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
                using var controlSocket = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
                // Video: codec, then the session packet's flags word, width and height; then a
                // configuration packet, a key frame and a delta frame. Audio: codec 0, none.
                var meta = new byte[16];
                "h264"u8.CopyTo(meta);
                // After the four codec bytes, each field is a big-endian 32-bit word, 16 bytes in
                // all, and carries the size 1080 by 2400 that the sink must report.
                BinaryPrimitives.WriteUInt32BigEndian(meta.AsSpan(4), 0x8000_0000);
                BinaryPrimitives.WriteUInt32BigEndian(meta.AsSpan(8), 1080);
                BinaryPrimitives.WriteUInt32BigEndian(meta.AsSpan(12), 2400);
                await videoSocket.GetStream().WriteAsync(meta);
                // Four zero bytes form the audio codec, so no audio stream follows.
                await audioSocket.GetStream().WriteAsync(new byte[4]);
                // Each packet is a 12-byte header, made of a big-endian 64-bit flags word and a
                // 32-bit payload length, followed by the payload.
                foreach (var (flags, payload) in new (ulong, byte[])[] { (1UL << 62, [0, 0, 0, 1, 0x67]), ((1UL << 61) | 1000, [0, 0, 0, 1, 0x65]), (2000, [0, 0, 1, 0x41]) })
                {
                    var header = new byte[12];
                    BinaryPrimitives.WriteUInt64BigEndian(header, flags);
                    BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(8), (uint)payload.Length);
                    await videoSocket.GetStream().WriteAsync(header.Concat(payload).ToArray());
                }
                // Read as one leading byte, a big-endian length of 2 and two text bytes, this
                // gives the clipboard text "hi" that the test awaits from ClipboardReceived.
                await controlSocket.GetStream().WriteAsync(new byte[] { 0, 0, 0, 0, 2, (byte)'h', (byte)'i' });

                Assert.Equal("hi", await clipboard.Task.WaitAsync(TimeSpan.FromSeconds(5)));
                // Frames reach the sink on the service's own schedule, so the test polls until
                // both have arrived.
                for (var i = 0; i < 250 && video.KeyFrames.Count < 2; i++) await Task.Delay(20);
                // The control serial comes from the fake devices listing, and the size from the
                // session packet.
                Assert.Equal(("R58M", (1080, 2400)), (source.ActiveControlSerial, video.Started));
                Assert.Equal(new[] { true, false }, video.KeyFrames);
                // The key can be sent because the USB session owns control. The 14-byte message
                // read back carries the key code 4 as a big-endian word at offset 2.
                await source.SendKeyAsync(0, 4);
                var key = new byte[14];
                await controlSocket.GetStream().ReadExactlyAsync(key).AsTask().WaitAsync(TimeSpan.FromSeconds(5));
                Assert.Equal(4u, BinaryPrimitives.ReadUInt32BigEndian(key.AsSpan(2)));

                await source.StopAsync();
                await session.WaitAsync(TimeSpan.FromSeconds(5));
            }
            finally { listener.Stop(); }
            // Repeats and Connecting entries are dropped, so only the order of the distinct phases
            // is checked.
            lock (states)
                Assert.Equal(new[] { AndroidPhoneSourceState.Bootstrapping, AndroidPhoneSourceState.WaitingForVideo, AndroidPhoneSourceState.Streaming, AndroidPhoneSourceState.Stopped },
                    states.Distinct().Where(s => s != AndroidPhoneSourceState.Connecting));
            // Control ends with the session, so no serial owns it any more.
            Assert.Null(source.ActiveControlSerial);
            // The removal is polled for up to about 2 seconds, because it may be logged after the
            // session task completes.
            for (var i = 0; i < 100 && !File.ReadAllText(Path.Combine(work, "adb.log")).Contains("--remove"); i++) await Task.Delay(20);
            Assert.Contains(File.ReadAllLines(Path.Combine(work, "adb.log")), line => line.StartsWith("-s R58M forward --remove tcp:"));
        }
        finally
        {
            Directory.Delete(resources, true);
            Directory.Delete(work, true);
        }
    }

    [Fact]
    public async Task Control_NeedsAUsbSessionThatOwnsIt()
    {
        // A fresh source with no session at all.
        var source = new AndroidPhoneSourceService(new VideoSink(), null, null, null, null, false, null);
        // Both control calls need a USB session that owns control, so each fails with
        // InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => source.SendKeyAsync(0, 4));
        await Assert.ThrowsAsync<InvalidOperationException>(() => source.InstallApkAsync("app.apk"));
        Assert.Null(source.CurrentAdbHubProjection());
        // Even a target built from the current revision and the USB test's serial is not current
        // when no session owns control.
        Assert.False(source.IsCurrentAdbHubTarget(new PririliaLinkAdbHubTarget(source.AIControlRevision, "R58M")));
    }

    [Fact]
    public void WirelessPairing_NeedsTwoEndpointsAndTheCode()
    {
        // Surrounding spaces are trimmed, and a numeric address with a port is kept as it is.
        Assert.True(AndroidPhoneSourceService.TryNormalizeWirelessAdbEndpoint(" 192.168.1.5:37099 ", out var endpoint));
        Assert.Equal("192.168.1.5:37099", endpoint);
        // A host name is refused, and so is port 0 on an otherwise valid address.
        Assert.False(AndroidPhoneSourceService.TryNormalizeWirelessAdbEndpoint("phone.local:37099", out _));
        Assert.False(AndroidPhoneSourceService.TryNormalizeWirelessAdbEndpoint("192.168.1.5:0", out _));
        // Two endpoints and a six-digit code pass; setting the first flag, or giving a four-digit
        // code, refuses the same request.
        Assert.True(AndroidPhoneSourceService.CanSubmitWirelessAdbPairing(false, false, "192.168.1.5:37099", "482913", "192.168.1.5:41235"));
        Assert.False(AndroidPhoneSourceService.CanSubmitWirelessAdbPairing(true, false, "192.168.1.5:37099", "482913", "192.168.1.5:41235"));
        Assert.False(AndroidPhoneSourceService.CanSubmitWirelessAdbPairing(false, false, "192.168.1.5:37099", "4829", "192.168.1.5:41235"));
    }

    /// <summary>
    /// Records the size the service starts it with and each unit's key-frame flag; configuration
    /// and stop are ignored.
    /// </summary>
    private sealed class VideoSink : IAndroidVideoSink
    {
        public (int, int) Started;
        public readonly List<bool> KeyFrames = new();
        public Task StartAsync(int width, int height, double fps, CancellationToken cancellationToken) { Started = (width, height); return Task.CompletedTask; }
        public void SetConfiguration(ReadOnlySpan<byte> annexB) { }
        public void PushAccessUnit(ReadOnlySpan<byte> annexB, long presentationTimestampUs, bool keyFrame) => KeyFrames.Add(keyFrame);
        public void Stop() { }
    }

    /// <summary>
    /// Records each start's format and counts the PCM pushes.
    /// </summary>
    private sealed class AudioSink : IAndroidAudioSink
    {
        public readonly List<(int, int, int)> Starts = new();
        public int Pushes;
        public Task StartAsync(int sampleRate, int bitsPerSample, int channels, CancellationToken cancellationToken) { Starts.Add((sampleRate, bitsPerSample, channels)); return Task.CompletedTask; }
        public void PushPcm(ReadOnlySpan<byte> pcmS16Le, long presentationTimestampUs) => Pushes++;
        public void Suspend() { }
        public void Stop() { }
    }

    // A phone's Link server on loopback: accepts one receiver and reads its client hello.
    private sealed class FakePhone : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which is read back through Port.
        /// </summary>
        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private TcpClient? _client;
        public FakePhone() => _listener.Start();
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Must be called before SendAsync, which writes to the client accepted here.
        /// </summary>
        public async Task<string> AcceptAndReadHelloAsync()
        {
            _client = await _listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var parser = new PririliaLinkPacketParser();
            var buffer = new byte[4096];
            while (true)
            {
                // Reads until the parser yields a whole packet, since the hello can arrive over
                // more than one read, and returns the first packet's payload as UTF-8 text.
                var read = await _client.GetStream().ReadAsync(buffer).AsTask().WaitAsync(TimeSpan.FromSeconds(5));
                var packets = parser.Append(buffer.AsSpan(0, read));
                if (packets.Count > 0) return Encoding.UTF8.GetString(packets[0].Payload);
            }
        }

        /// <summary>
        /// Frames the payload with the shared protocol encoder, the same framing the service's
        /// parser reads.
        /// </summary>
        public Task SendAsync(PririliaLinkPacketKind kind, PririliaLinkPacketFlags flags, byte[] payload) =>
            _client!.GetStream().WriteAsync(PririliaLinkProtocol.Encode(kind, flags, 0, 0, payload)).AsTask();

        public void Dispose()
        {
            _client?.Dispose();
            _listener.Stop();
        }
    }
}

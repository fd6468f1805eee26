/*
 * Runs the RTMP client, and the live output built on it, against a scripted server on a loopback
 * port picked by the system. ServeAsync answers the handshake, reads the client's chunked messages
 * and replies to connect, createStream and publish. It returns everything received once a
 * non-command message satisfies the test's condition, and each test then decodes that list.
 */
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

/// <summary>
/// The RTMP client against a small ingest stand-in on loopback: handshake, connect, createStream,
/// publish, then one video message.
/// </summary>
public class StudioRtmpClientTests
{
    /// <summary>
    /// One reassembled client message: type id, message stream id, timestamp and payload.
    /// </summary>
    internal sealed record Message(byte Type, uint StreamId, uint Timestamp, byte[] Payload);

    /// <summary>Reads one message the client sent; the client always uses full headers or continuations.</summary>
    private static async Task<Message> ReadMessageAsync(Stream stream, int chunkSize)
    {
        // A full chunk header is 12 bytes: basic header, 3-byte timestamp, 3-byte length, type
        // byte and a 4-byte stream id.
        byte[] header = new byte[12];
        await stream.ReadExactlyAsync(header);
        // The top two bits of the basic header must be zero, which marks a full header.
        Assert.Equal(0, header[0] >> 6);
        int length = (int)StudioRtmpClient.UInt24(header.AsSpan(4));
        byte[] payload = new byte[length];
        for (int offset = 0; offset < length;)
        {
            // Each continuation chunk starts with a one-byte header whose top bits are 11. With
            // chunk size 128, a 300-byte payload arrives as 128, 128 and 44 bytes, with two
            // continuation bytes in between.
            if (offset != 0) Assert.Equal(0xC0, (await ReadByteAsync(stream)) & 0xC0);
            int count = Math.Min(chunkSize, length - offset);
            await stream.ReadExactlyAsync(payload.AsMemory(offset, count));
            offset += count;
        }
        // The stream id is little-endian, unlike the other header fields, and the timestamp is the
        // 24-bit field after the basic header.
        return new(header[7], BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8)),
            StudioRtmpClient.UInt24(header.AsSpan(1)), payload);
    }

    private static async Task<int> ReadByteAsync(Stream stream)
    {
        byte[] one = new byte[1];
        await stream.ReadExactlyAsync(one);
        return one[0];
    }

    /// <summary>
    /// Sends an AMF0 command (type 20) on chunk stream 3 with a zero timestamp and stream id. No
    /// continuation headers are written, so the payload must fit in one 128-byte chunk, the size
    /// the server never changes.
    /// </summary>
    private static async Task SendCommandAsync(Stream stream, params object?[] values)
    {
        byte[] payload = StudioAmf.Encode(values);
        Assert.True(payload.Length <= 128);
        byte[] header = new byte[12];
        header[0] = 3;
        StudioRtmpClient.PutUInt24(header.AsSpan(4), (uint)payload.Length);
        header[7] = 20;
        await stream.WriteAsync(header);
        await stream.WriteAsync(payload);
    }

    internal static async Task<List<Message>> ServeAsync(TcpListener listener, bool refusePublish,
        Func<List<Message>, bool>? done = null, Task? holdOpen = null)
    {
        using var socket = await listener.AcceptTcpClientAsync();
        var stream = socket.GetStream();
        // C0 is the version byte 3, followed by the 1536-byte C1.
        byte[] c0c1 = new byte[1537];
        await stream.ReadExactlyAsync(c0c1);
        Assert.Equal(3, c0c1[0]);
        byte[] s1 = new byte[1536];
        Random.Shared.NextBytes(s1);
        // S0, a random S1 and an S2 that echoes C1, all in a single write.
        await stream.WriteAsync(new byte[] { 3 }.Concat(s1).Concat(c0c1.AsSpan(1).ToArray()).ToArray());
        byte[] c2 = new byte[1536];
        await stream.ReadExactlyAsync(c2);
        // The client's C2 must echo S1 for the handshake to count.
        Assert.Equal(s1, c2);

        var received = new List<Message>();
        // 128 is the default chunk size. A Set Chunk Size message (type 1) replaces it with its
        // 4-byte big-endian payload.
        int chunkSize = 128;
        while (true)
        {
            var message = await ReadMessageAsync(stream, chunkSize);
            received.Add(message);
            if (message.Type == 1) { chunkSize = BinaryPrimitives.ReadInt32BigEndian(message.Payload); continue; }
            // Any message other than a command can end the session. holdOpen keeps the socket open
            // until the test releases it, so the client does not see a close first.
            if (message.Type != 20)
            {
                if (done is null || done(received))
                {
                    if (holdOpen is not null) await holdOpen;
                    return received;
                }
                continue;
            }
            var command = StudioAmf.Decode(message.Payload);
            switch (command[0])
            {
                case "connect":
                    // The reply echoes the transaction id from command[1].
                    await SendCommandAsync(stream, "_result", command[1], null,
                        new Dictionary<string, object?> { ["code"] = "NetConnection.Connect.Success" });
                    break;
                case "createStream":
                    // The client is told to use stream 1, which the video message at 747 carries.
                    await SendCommandAsync(stream, "_result", command[1], null, 1.0);
                    break;
                case "publish":
                    await SendCommandAsync(stream, "onStatus", 0.0, null, new Dictionary<string, object?>
                        { ["code"] = refusePublish ? "NetStream.Publish.BadName" : "NetStream.Publish.Start" });
                    // Returning here disposes the socket, so the client sees the refusal and then
                    // the close.
                    if (refusePublish) return received;
                    break;
            }
        }
    }

    [Fact]
    public async Task Client_handshakes_connects_and_publishes_against_a_loopback_ingest()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = ServeAsync(listener, refusePublish: false);
            await using var client = new StudioRtmpClient();
            // The query string stays part of the app name, and the stream key is passed
            // separately.
            var destination = StudioDestination.Parse($"rtmp://127.0.0.1:{port}/live?token=1", "stream-key");

            await client.ConnectAsync(destination, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));
            byte[] video = new byte[5000];
            video[0] = 0x17;
            await client.SendVideoAsync(40, video, CancellationToken.None);

            var received = await server.WaitAsync(TimeSpan.FromSeconds(10));
            // The test expects connect as the second message received and publish as the fourth.
            var connect = StudioAmf.Decode(received[1].Payload);
            Assert.Equal("connect", connect[0]);
            var properties = Assert.IsType<Dictionary<string, object?>>(connect[2]);
            Assert.Equal("live?token=1", properties["app"]);
            var publish = StudioAmf.Decode(received[3].Payload);
            // publish carries transaction 0, a null, the stream key and the type "live".
            Assert.Equal(new object?[] { "publish", 0.0, null, "stream-key", "live" }, publish);
            var sent = received[^1];
            Assert.Equal((byte)9, sent.Type);
            Assert.Equal(1u, sent.StreamId);
            Assert.Equal(40u, sent.Timestamp);
            // The 5000-byte payload arrives whole after chunk reassembly.
            Assert.Equal(video, sent.Payload);
        }
        finally { listener.Stop(); }
    }

    [Fact]
    public async Task Refused_publish_fails_the_connection()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var server = ServeAsync(listener, refusePublish: true);
            await using var client = new StudioRtmpClient();
            var destination = StudioDestination.Parse($"rtmp://127.0.0.1:{port}/live", "bad");
            // A BadName status makes ConnectAsync throw.
            await Assert.ThrowsAnyAsync<Exception>(() =>
                client.ConnectAsync(destination, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10)));
            await server;
        }
        finally { listener.Stop(); }
    }

    [Fact]
    public async Task Live_output_goes_live_with_configuration_ahead_of_media()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var release = new TaskCompletionSource();
            var server = ServeAsync(listener, refusePublish: false,
                received => received.Any(message => message.Type == 8 && message.Payload[1] == 1), release.Task);
            var queue = new StudioPacketQueue();
            byte[] sps = [0x67, 0x64, 0x00, 0x1f, 0xac], pps = [0x68, 0xee, 0x3c, 0x80], idr = [0x65, 0x88, 0x84];
            long time = 1_000_000;
            // Offers both configurations, a keyframe at time and audio 10 ms later, then moves
            // time on by 100 ms. The output receives this as a callback.
            void Keyframe()
            {
                queue.TryOffer(new StudioPacket([0, 0, 0, 1, .. sps, 0, 0, 0, 1, .. pps], 2, 0, false));
                queue.TryOffer(new StudioPacket([0x11, 0x90], 3, 0, false));
                queue.TryOffer(new StudioPacket([0, 0, 0, 1, .. idr], 0, time, true));
                queue.TryOffer(new StudioPacket([0x21, 0x10], 1, time + 10_000, false));
                time += 100_000;
            }
            var destination = StudioDestination.Parse($"rtmp://127.0.0.1:{port}/live", "key");
            await using var output = new StudioLiveOutput(destination, queue, 30, Keyframe, 1280, 720);

            await output.StartAsync().WaitAsync(TimeSpan.FromSeconds(10));

            Assert.Equal("live", output.State);
            release.SetResult();
            var media = (await server.WaitAsync(TimeSpan.FromSeconds(10)))
                .Where(message => message.Type is 8 or 9 or 18).ToList();
            // The order must be metadata, the AVC sequence header, the keyframe, the AAC config
            // and then raw AAC.
            Assert.Equal("onMetaData", StudioAmf.Decode(media[0].Payload)[0]);
            Assert.Equal(new byte[] { 0x17, 0, 0, 0, 0, 1 }, media[1].Payload[..6]);
            Assert.Equal(new byte[] { 0x17, 1 }, media[2].Payload[..2]);
            Assert.Equal(new byte[] { 0xaf, 0, 0x11, 0x90 }, media[3].Payload);
            Assert.Equal(new byte[] { 0xaf, 1, 0x21, 0x10 }, media[4].Payload);
            // The keyframe at 1_000_000 µs becomes timestamp 0, so audio at 1_010_000 µs goes out
            // as 10 ms.
            Assert.Equal(10u, media[4].Timestamp);
        }
        finally { listener.Stop(); }
    }

    [Fact]
    public void Destination_keeps_the_key_out_of_its_text_and_refuses_other_schemes()
    {
        var destination = StudioDestination.Parse("rtmps://ingest.example/app", "secret");
        // rtmps without an explicit port defaults to 443.
        Assert.Equal(443, destination.Port);
        // The stream key stays out of ToString, and an http URL is rejected.
        Assert.DoesNotContain("secret", destination.ToString());
        Assert.Throws<ArgumentException>(() => StudioDestination.Parse("http://ingest.example/app", "key"));
    }
}

/*
 * Publishes a live audio and video stream to an RTMP or RTMPS server. ConnectAsync opens TCP (with
 * TLS for rtmps), does the version-3 handshake, and starts a background read loop before sending
 * the connect, createStream and publish commands. The read loop reassembles incoming chunks,
 * handles protocol control messages and resolves pending command replies. After that, callers push
 * FLV-tagged frames and metadata through the send methods. Every outgoing message goes through
 * WriteMessageAsync, whose write gate stops chunks from the caller and from the reader's
 * acknowledgements or ping replies from interleaving.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;

namespace SelvoNor.Studio;

internal sealed class StudioRtmpClient : IAsyncDisposable
{
    private readonly TcpClient _tcp = new();
    private readonly SemaphoreSlim _writeGate = new(1, 1);
    /// <summary>
    /// Pending command replies, keyed by transaction id; the read loop completes or fails each
    /// entry when the matching _result or _error arrives.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource<object[]>> _transactions = new();
    /// <summary>
    /// Completed by the onStatus code NetStream.Publish.Start; ConnectAsync does not return until
    /// this happens.
    /// </summary>
    private readonly TaskCompletionSource _published = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly CancellationTokenSource _closed = new();
    private Stream? _stream;
    private Task? _reader;
    private int _streamId;
    private int _transactionId;
    /// <summary>
    /// Outgoing chunk size; starts at the protocol default of 128 and becomes 4096 once the server
    /// has been told.
    /// </summary>
    private int _outputChunk = 128;
    private long _readBytes;
    private long _acknowledged;
    /// <summary>
    /// Bytes the server may send before an acknowledgement is due; replaced by the server's window
    /// acknowledgement size message.
    /// </summary>
    private uint _ackWindow = 2500000;
    /// <summary>
    /// Faults when the transport ends abnormally, so owners can watch for a dropped connection;
    /// before connecting it is already complete.
    /// </summary>
    internal Task Completion => _reader ?? Task.CompletedTask;

    public async Task ConnectAsync(StudioDestination destination, CancellationToken cancellation)
    {
        // The 12-second deadline covers the whole connect, including waiting for publish to start;
        // the read loop is given only _closed, so it outlives this deadline.
        using var deadline = CancellationTokenSource.CreateLinkedTokenSource(cancellation, _closed.Token);
        deadline.CancelAfter(TimeSpan.FromSeconds(12));
        CancellationToken token = deadline.Token;
        await _tcp.ConnectAsync(destination.Endpoint.Host, destination.Port, token).ConfigureAwait(false);
        _tcp.NoDelay = true;
        _stream = _tcp.GetStream();
        if (destination.Endpoint.Scheme == "rtmps")
        {
            var ssl = new SslStream(_stream, leaveInnerStreamOpen: false);
            _stream = ssl;
            await ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
            {
                TargetHost = destination.Endpoint.Host,
                CertificateRevocationCheckMode = X509RevocationMode.Online
            }, token).ConfigureAwait(false);
        }
        // C0 plus C1: version byte 3, then eight zero bytes (time and zero fields), then 1528
        // random bytes.
        byte[] c0 = new byte[1537];
        c0[0] = 3;
        RandomNumberGenerator.Fill(c0.AsSpan(9));
        await _stream.WriteAsync(c0, token).ConfigureAwait(false);
        byte[] s0s1s2 = new byte[3073];
        // S0, S1 and S2 together; S1 is echoed back unchanged as C2.
        await ReadExactlyAsync(s0s1s2, token).ConfigureAwait(false);
        if (s0s1s2[0] != 3) throw new InvalidDataException("Unsupported live protocol.");
        await _stream.WriteAsync(s0s1s2.AsMemory(1, 1536), token).ConfigureAwait(false);
        // The reader must be running before any command is sent, or replies could not be matched
        // to their transactions.
        _reader = ReadLoopAsync(_closed.Token);
        byte[] chunk = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(chunk, 4096);
        // Sends Set Chunk Size; _outputChunk changes only afterwards, so the server never receives
        // 4096-byte chunks before it knows the new size.
        await WriteMessageAsync(2, 1, 0, 0, chunk, token).ConfigureAwait(false);
        _outputChunk = 4096;
        await InvokeAsync("connect", new Dictionary<string, object?>
        {
            ["app"] = destination.App,
            ["type"] = "nonprivate",
            ["tcUrl"] = destination.Endpoint.AbsoluteUri,
            ["flashVer"] = "FMLE/3.0 (compatible; Pririlia)",
            ["fpad"] = false,
            ["capabilities"] = 15.0,
            ["audioCodecs"] = 1024.0,
            ["videoCodecs"] = 128.0,
            ["videoFunction"] = 1.0,
            ["objectEncoding"] = 0.0
        }, token).ConfigureAwait(false);
        var created = await InvokeAsync("createStream", null, token).ConfigureAwait(false);
        // The new stream id is the last reply value and must be a number from 1 to int.MaxValue,
        // for example 1.0 becomes stream 1.
        if (created.LastOrDefault() is not double id || id < 1 || id > int.MaxValue) throw new InvalidDataException("Invalid live stream identifier.");
        _streamId = (int)id;
        // Publish uses transaction 0 and gets no _result reply; success is signalled through
        // onStatus and _published instead.
        await CommandAsync("publish", 0, null, [destination.StreamName, "live"], _streamId, token).ConfigureAwait(false);
        await _published.Task.WaitAsync(token).ConfigureAwait(false);
    }
    /// <summary>
    /// Video goes as message type 9 on chunk stream 6, audio as type 8 on chunk stream 4, and
    /// metadata as an AMF0 data message (type 18) at timestamp 0, all on the published stream.
    /// </summary>
    public Task SendVideoAsync(uint milliseconds, byte[] flvPayload, CancellationToken token) => WriteMessageAsync(6, 9, (uint)_streamId, milliseconds, flvPayload, token);
    public Task SendAudioAsync(uint milliseconds, byte[] flvPayload, CancellationToken token) => WriteMessageAsync(4, 8, (uint)_streamId, milliseconds, flvPayload, token);
    public Task SendMetadataAsync(int width, int height, int fps, CancellationToken token) => WriteMessageAsync(5, 18, (uint)_streamId, 0, StudioAmf.Encode(["onMetaData", new StudioAmf.MixedArray(new() { ["width"] = (double)width, ["height"] = (double)height, ["framerate"] = (double)fps, ["videocodecid"] = 7.0, ["audiocodecid"] = 10.0, ["audiosamplerate"] = 48000.0, ["stereo"] = true })]), token);

    private async Task<object[]> InvokeAsync(string command, object? argument, CancellationToken token)
    {
        // Captured once so that the check below and the later wait refer to the same reader task.
        var observedReader = _reader;
        token.ThrowIfCancellationRequested();
        if (observedReader?.IsCompleted is true) await EndedReaderAsync(observedReader).ConfigureAwait(false);
        int id = Interlocked.Increment(ref _transactionId);
        var response = new TaskCompletionSource<object[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before the command is written, so a reply that arrives immediately still
        // finds its entry.
        _transactions[id] = response;
        try
        {
            await CommandAsync(command, id, argument, [], 0, token).ConfigureAwait(false);
            // If the reader ends before a reply arrives, the call fails with an IOException
            // instead of waiting until the token fires.
            if (observedReader is not null && await Task.WhenAny(response.Task, observedReader).WaitAsync(token).ConfigureAwait(false) == observedReader)
            {
                token.ThrowIfCancellationRequested();
                await EndedReaderAsync(observedReader).ConfigureAwait(false);
            }
            return await response.Task.WaitAsync(token).ConfigureAwait(false);
        }
        finally
        {
            _transactions.TryRemove(id, out _);
        }
    }

    private static async Task EndedReaderAsync(Task reader)
    {
        try { await reader.ConfigureAwait(false); } catch { }
        throw new IOException("Live transport ended.");
    }

    /// <summary>
    /// Commands are AMF0 command messages (type 20) on chunk stream 3 with timestamp 0: name,
    /// transaction id as a double, the argument object, then any extra values.
    /// </summary>
    private Task CommandAsync(string name, int id, object? argument, object?[] extra, int streamId, CancellationToken token) => WriteMessageAsync(3, 20, (uint)streamId, 0, StudioAmf.Encode([name, (double)id, argument, .. extra]), token);
    internal async Task WriteMessageAsync(int channel, byte type, uint streamId, uint timestamp, byte[] payload, CancellationToken token)
    {
        // The length field has 24 bits, and ids 2 to 63 are the ones that fit a one-byte basic
        // header, because 0 and 1 mark longer ids.
        if (_stream is null || payload.Length > 0xFFFFFF || channel is < 2 or > 63) throw new InvalidOperationException("Invalid live message.");
        await _writeGate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            // A timestamp of 0xFFFFFF or more puts 0xFFFFFF in the header and the full value in
            // four extra bytes on every chunk of the message.
            bool extended = timestamp >= 0xFFFFFF;
            int offset = 0;
            // Splits the payload into chunks. Example: 10000 bytes on channel 6 with chunk size
            // 4096 give a 12-byte type 0 header and 4096 bytes, then header byte 0xC6 and 4096
            // bytes, then 0xC6 and 1808 bytes. An empty payload still sends one header.
            do
            {
                bool first = offset == 0;
                byte[] header = new byte[(first ? 12 : 1) + (extended ? 4 : 0)];
                header[0] = (byte)((first ? 0 : 0xC0) | channel);
                if (first)
                {
                    PutUInt24(header.AsSpan(1), Math.Min(timestamp, 0xFFFFFF));
                    PutUInt24(header.AsSpan(4), (uint)payload.Length);
                    header[7] = type;
                    // RTMP stores the message stream id little-endian, unlike the other header
                    // fields.
                    BinaryPrimitives.WriteUInt32LittleEndian(header.AsSpan(8), streamId);
                }
                if (extended) BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(first ? 12 : 1), timestamp);
                await _stream.WriteAsync(header, token).ConfigureAwait(false);
                int count = Math.Min(_outputChunk, payload.Length - offset);
                if (count > 0) await _stream.WriteAsync(payload.AsMemory(offset, count), token).ConfigureAwait(false);
                offset += count;
            } while (offset < payload.Length);
        }
        finally { _writeGate.Release(); }
    }

    private async Task ReadLoopAsync(CancellationToken token)
    {
        // Per-chunk-stream reassembly state, the server's chunk size (128 until it sends Set Chunk
        // Size), and the total bytes held in reassembly buffers.
        var chunks = new Dictionary<int, ChunkState>(); int inputChunk = 128; int allocated = 0;
        try
        {
            while (!token.IsCancellationRequested)
            {
                int b = await ByteAsync(token).ConfigureAwait(false);
                int format = b >> 6, chunk = b & 63;
                // Ids 0 and 1 mark longer ids. For example, bytes 0x01 0x10 0x02 give 64 + 16 + 2
                // × 256 = 592.
                if (chunk == 0) chunk = 64 + await ByteAsync(token).ConfigureAwait(false);
                else if (chunk == 1) { int low = 64 + await ByteAsync(token).ConfigureAwait(false); chunk = low + 256 * await ByteAsync(token).ConfigureAwait(false); }
                // At most 64 chunk streams are tracked, which together with the buffer budget
                // bounds memory use.
                if (!chunks.TryGetValue(chunk, out var state)) { if (chunks.Count >= 64) throw new InvalidDataException("Too many live chunk streams."); chunks[chunk] = state = new(); }
                if (format != 0 && !state.Initialized) throw new InvalidDataException("Invalid live chunk order.");
                // True while a message is only partly received; only a type 3 chunk may continue
                // it.
                bool continuing = state.Received > 0 && state.Received < state.Length;
                if (format != 3 && continuing) throw new InvalidDataException("Interrupted live message.");
                if (format is 0 or 1 or 2)
                {
                    int size = format == 0 ? 11 : format == 1 ? 7 : 3; byte[] header = new byte[size]; await ReadExactlyAsync(header, token).ConfigureAwait(false);
                    uint timestamp = UInt24(header); state.Extended = timestamp == 0xFFFFFF;
                    if (state.Extended) { byte[] extended = new byte[4]; await ReadExactlyAsync(extended, token).ConfigureAwait(false); timestamp = BinaryPrimitives.ReadUInt32BigEndian(extended); }
                    // Type 0 carries an absolute timestamp; types 1 and 2 carry a delta, which is
                    // kept for later type 3 chunks that start new messages.
                    if (format == 0) { state.Timestamp = timestamp; state.Delta = 0; } else { state.Delta = timestamp; state.Timestamp += timestamp; }
                    if (format is 0 or 1) { state.Length = (int)UInt24(header.AsSpan(3)); state.Type = header[6]; if (state.Length > 1_048_576) throw new InvalidDataException("Live message exceeds limit."); }
                    if (format == 0) state.StreamId = BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(7));
                    state.Initialized = true;
                }
                else
                {
                    // A type 3 chunk that starts a new message repeats the previous header and
                    // advances the timestamp by the stored delta.
                    if (!continuing) state.Timestamp += state.Delta;
                    if (state.Extended) await ReadExactlyAsync(new byte[4], token).ConfigureAwait(false);
                }
                // Starting a message returns the old buffer's size to the budget before checking
                // the new one. Reassembly buffers may hold at most 8 MiB in total, on top of the 1
                // MiB limit per message.
                if (!continuing) { allocated -= state.Buffer.Length; if (state.Length > 8_388_608 - allocated) throw new InvalidDataException("Live receive budget exceeded."); state.Received = 0; state.Buffer = new byte[state.Length]; allocated += state.Length; }
                int count = Math.Min(inputChunk, state.Length - state.Received);
                await ReadExactlyAsync(state.Buffer.AsMemory(state.Received, count), token).ConfigureAwait(false);
                state.Received += count;
                // For example, with the default window an acknowledgement of the total bytes read
                // goes out once 2,500,000 bytes have arrived since the last one.
                if (_readBytes - _acknowledged >= _ackWindow) { byte[] ack = new byte[4]; BinaryPrimitives.WriteUInt32BigEndian(ack, (uint)_readBytes); await WriteMessageAsync(2, 3, 0, 0, ack, token).ConfigureAwait(false); _acknowledged = _readBytes; }
                if (state.Received == state.Length)
                {
                    // Control messages by type: 1 sets the incoming chunk size (top bit cleared, 1
                    // to 1048576); 2 aborts a chunk stream by marking its message complete; 5 sets
                    // the window (clamped to 1024–10,000,000); a type 4 ping (event 6) is answered
                    // with the same body as event 7.
                    if (state.Type == 1 && state.Length == 4) { inputChunk = (int)(BinaryPrimitives.ReadUInt32BigEndian(state.Buffer) & 0x7FFFFFFF); if (inputChunk is < 1 or > 1048576) throw new InvalidDataException("Invalid live chunk size."); }
                    else if (state.Type == 2 && state.Length == 4) { var aborted = BinaryPrimitives.ReadInt32BigEndian(state.Buffer); if (chunks.TryGetValue(aborted, out var abortedState)) abortedState.Received = abortedState.Length; }
                    else if (state.Type == 5 && state.Length == 4) _ackWindow = Math.Clamp(BinaryPrimitives.ReadUInt32BigEndian(state.Buffer), 1024, 10_000_000);
                    else if (state.Type == 4 && state.Length >= 6 && BinaryPrimitives.ReadUInt16BigEndian(state.Buffer) == 6) { var response = state.Buffer.ToArray(); response[1] = 7; await WriteMessageAsync(2, 4, 0, 0, response, token).ConfigureAwait(false); }
                    else if (state.Type is 20 or 17) HandleCommand(state.Type == 17 ? state.Buffer.AsSpan(1) : state.Buffer);
                    state = null;
                }
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch
        {
            var ended = new IOException("Live transport ended.");
            _published.TrySetException(ended);
            foreach (var waiting in _transactions.Values) waiting.TrySetException(ended);
            throw ended;
        }
        finally
        {
            // Anything still pending is cancelled; entries that already failed above keep their
            // exception, because TrySet calls do nothing on completed tasks.
            foreach (var waiting in _transactions.Values) waiting.TrySetCanceled();
            _published.TrySetCanceled();
        }
    }

    private void HandleCommand(ReadOnlySpan<byte> payload)
    {
        var values = StudioAmf.Decode(payload);
        // Replies need a string name followed by at least one value; shorter or unnamed messages
        // are ignored.
        if (values.Length < 2 || values[0] is not string name) return;
        if (name == "_result" && values[1] is double id && _transactions.TryGetValue((int)id, out var response)) response.TrySetResult(values);
        if (name == "_error" && values[1] is double errorId && _transactions.TryGetValue((int)errorId, out var failed)) failed.TrySetException(new IOException("Live server rejected the connection."));
        // The status code is read from the last dictionary among the decoded values.
        if (name == "onStatus" && values.OfType<Dictionary<string, object?>>().LastOrDefault()?.GetValueOrDefault("code") is string code)
        {
            if (code == "NetStream.Publish.Start") _published.TrySetResult();
            else if (code.Contains("Failed", StringComparison.Ordinal) || code.Contains("BadName", StringComparison.Ordinal) || code.Contains("Denied", StringComparison.Ordinal)) throw new IOException("Live server rejected publishing.");
        }
    }
    private async ValueTask<int> ByteAsync(CancellationToken token) { byte[] one = new byte[1]; await ReadExactlyAsync(one, token).ConfigureAwait(false); return one[0]; }
    /// <summary>
    /// Every byte read is added to _readBytes, which drives the acknowledgement check in the read
    /// loop.
    /// </summary>
    private async ValueTask ReadExactlyAsync(Memory<byte> buffer, CancellationToken token) { if (_stream is null) throw new InvalidOperationException("Live transport is closed."); await _stream.ReadExactlyAsync(buffer, token).ConfigureAwait(false); _readBytes += buffer.Length; }
    /// <summary>
    /// Big-endian 24-bit fields; PutUInt24 keeps only the low 24 bits of the value.
    /// </summary>
    internal static uint UInt24(ReadOnlySpan<byte> bytes) => ((uint)bytes[0] << 16) | ((uint)bytes[1] << 8) | bytes[2];
    internal static void PutUInt24(Span<byte> bytes, uint value) { bytes[0] = (byte)(value >> 16); bytes[1] = (byte)(value >> 8); bytes[2] = (byte)value; }

    /// <summary>
    /// Header fields of the last message on one chunk stream, plus the buffer of the message being
    /// reassembled.
    /// </summary>
    private sealed class ChunkState
    {
        internal uint Timestamp, Delta, StreamId;
        internal int Length, Received;
        internal byte Type;
        internal bool Extended, Initialized;
        internal byte[] Buffer = [];
    }

    public async ValueTask DisposeAsync()
    {
        // Cancelling first means the reader's cancellation counts as a normal stop; closing the
        // socket and stream unblocks any pending read, and whatever the reader ends with is
        // ignored before the token source is disposed.
        _closed.Cancel();
        _tcp.Dispose();
        _stream?.Dispose();
        if (_reader is not null) try { await _reader.ConfigureAwait(false); } catch { }
        _closed.Dispose();
    }
}

/*
 * Records each selected audio track as its own timestamp-aligned stereo 16-bit WAV file at 48 kHz,
 * and also defines normalized picture geometry and RTMP destination parsing. Producers hand
 * 4096-byte blocks to StudioIndependentAudio.TryOffer, which drops or queues them in a bounded
 * channel. A single background RunAsync loop routes each block to a per-track TrackWriter. The
 * writer places samples by their time since the program origin, pads small gaps with silence and
 * rolls files over at 512 MiB. SelectProgramOrigin must be called before any block is queued.
 * FinishAsync closes admission, and a successful run then renames the .partial.wav segments and
 * writes complete.json last.
 */
using Concentus;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Numerics;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Channels;
using Vortice.Direct3D11;
using Vortice.DXGI;
using Windows.Graphics.DirectX.Direct3D11;

namespace SelvoNor.Studio;
sealed class StudioIndependentAudio
{
    readonly string _directory;
    /// <summary>
    /// Bits 0 to 9 select recorded track slots; the constructor rejects an empty mask or any bit
    /// above 9, so 1 &lt;&lt; 9 passes and 1 &lt;&lt; 10 throws.
    /// </summary>
    readonly uint _mask;
    /// <summary>
    /// Pairs each track slot with its identity name; array order sets the 1-based ordinal in the
    /// manifest.
    /// </summary>
    readonly (int Track, string Name)[] _trackOrder;
    /// <summary>
    /// Holds at most 128 blocks, and RunAsync is the only reader. Producers use TryWrite, which
    /// returns false instead of waiting when the queue is full.
    /// </summary>
    readonly Channel<Block> _queue = Channel.CreateBounded<Block>(new BoundedChannelOptions(128)
    {
        SingleReader = true,
        SingleWriter = false,
        FullMode = BoundedChannelFullMode.Wait,
        AllowSynchronousContinuations = false
    });
    /// <summary>
    /// A value of -1 means no origin yet; SelectProgramOrigin sets it once through
    /// compare-exchange, and later calls have no effect.
    /// </summary>
    long _origin = -1;
    /// <summary>
    /// Flags that hold 0 or 1 and are set through Interlocked so producer threads and the reader
    /// see the same state.
    /// </summary>
    int _closing, _failed;
    internal Task Completion { get; }
    internal bool Failed => Volatile.Read(ref _failed) != 0 || Completion.IsFaulted;
    internal StudioIndependentAudio(string recordingPath, uint mask, IReadOnlyList<(int Track, string Name)>? trackOrder = null)
    {
        if (mask == 0 || mask >> 10 != 0)
            throw new ArgumentException("Invalid audio track mask.");
        // The output folder is the full recording path plus a suffix; construction fails if any
        // file or folder already occupies it.
        _directory = Path.GetFullPath(recordingPath) + ".audio-tracks";
        if (Directory.Exists(_directory) || File.Exists(_directory))
            throw new IOException("Audio track destination exists.");
        _mask = mask;
        // Without an explicit order, slots come from FreezeTrackSlots over the mask, and each
        // slot's default name is used as its identity.
        _trackOrder = trackOrder?.ToArray() ?? StudioAudioChannelOrder.FreezeTrackSlots([], mask)
            .Select(slot => (slot, TrackName(slot))).ToArray();
        StudioAudioChannelOrder.ValidateTrackSlots(_trackOrder.Select(value => value.Track), mask);
        // Identity names must be non-blank, at most 80 characters, free of control characters and
        // unique under ordinal comparison.
        if (_trackOrder.Any(value => string.IsNullOrWhiteSpace(value.Name)
            || value.Name.Length > 80 || value.Name.Any(char.IsControl))
            || _trackOrder.Select(value => value.Name).Distinct(StringComparer.Ordinal).Count()
            != _trackOrder.Length)
            throw new ArgumentException("Invalid independent audio identity plan.");
        // The reader starts at once; a failure to create the folder surfaces through Completion
        // and Failed, not from the constructor.
        Completion = Task.Run(RunAsync);
    }
    internal void SelectProgramOrigin(long microseconds)
    {
        if (microseconds < 0) throw new ArgumentException("Invalid recording origin.");
        Interlocked.CompareExchange(ref _origin, microseconds, -1);
    }
    /// <summary>
    /// Returns false only when the recorder has failed or the block is malformed; blocks that are
    /// dropped on purpose still return true.
    /// </summary>
    internal bool TryOffer(int track, byte[] bytes, long microseconds)
    {
        if (Failed) return false;
        if (Volatile.Read(ref _closing) != 0) return true;
        if (track is < 0 or >= 10 || (_mask & (1 << track)) == 0) return true;
        // A block is exactly 1024 stereo frames of 16-bit samples, which is 4096 bytes.
        if (microseconds < 0 || bytes.Length != 1024 * 2 * sizeof(short)) return false;
        var origin = Interlocked.Read(ref _origin);
        // One block lasts about 21,333 µs. With an origin of 1,000,000, a block at 978,666 ends at
        // the origin and is dropped, while a block at 978,667 is kept and trimmed by the writer.
        if (origin < 0 || microseconds + 21_334L <= origin) return true;
        // TryWrite fails only when the bounded queue of 128 is full or completed; outside shutdown
        // that is treated as overflow, which fails the recorder and stops the reader.
        if (_queue.Writer.TryWrite(new(track, bytes, microseconds))) return true;
        // Closing completes the channel, which makes TryWrite fail, so that case is not counted as
        // overflow.
        if (Volatile.Read(ref _closing) != 0) return true;
        Interlocked.Exchange(ref _failed, 1);
        _queue.Writer.TryComplete();
        return false;
    }
    internal void CloseAdmission()
    {
        // The exchange lets only the first caller complete the channel.
        if (Interlocked.Exchange(ref _closing, 1) == 0) _queue.Writer.TryComplete();
    }
    internal async Task FinishAsync()
    {
        CloseAdmission();
        // Throws TimeoutException if the reader takes longer than 5 seconds, and rethrows any
        // exception from RunAsync.
        await Completion.WaitAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
    }
    async Task RunAsync()
    {
        // Writers are created lazily, one for each track slot seen.
        var writers = new Dictionary<int, TrackWriter>();
        try
        {
            Directory.CreateDirectory(_directory);
            await foreach (var block in _queue.Reader.ReadAllAsync().ConfigureAwait(false))
            {
                // After an overflow, TryOffer has already completed the channel; any block still
                // buffered then aborts the run here.
                if (Failed) throw new IOException("Independent audio mailbox overflow.");
                if (!writers.TryGetValue(block.Track, out var writer))
                    writers.Add(block.Track, writer = new(_directory, block.Track));
                // The origin is already set because TryOffer queues blocks only after it exists.
                writer.Write(block.Bytes, block.Microseconds, Interlocked.Read(ref _origin));
            }
            // Every slot in the mask must have delivered at least one block; otherwise no segment
            // is renamed and no manifest is written.
            if (Volatile.Read(ref _failed) != 0 || writers.Count != BitOperations.PopCount(_mask))
                throw new IOException("Independent tracks are incomplete.");
            // All segments are finalized before any rename, so a finalize failure leaves every
            // file still marked partial.
            foreach (var writer in writers.Values) writer.FinalizeSegment();
            foreach (var writer in writers.Values) writer.Publish();
            // The id field carries the identity name, and the name field matches the file prefix
            // TrackWriter used.
            var manifest = new
            {
                codec = "pcm_s16le",
                sampleRate = 48000,
                channels = 2,
                normalization = "post_gain_per_input",
                mask = _mask,
                tracks = _trackOrder.Select((track, index) => new
                {
                    ordinal = index + 1,
                    track = track.Track,
                    id = track.Name,
                    name = TrackName(track.Track)
                }).ToArray()
            };
            // The manifest is written only after every segment has been renamed.
            await File.WriteAllTextAsync(Path.Combine(_directory, "complete.json"),
                JsonSerializer.Serialize(manifest)).ConfigureAwait(false);
        }
        catch
        {
            // Sets the flag so Failed reports true before the faulted task is observed.
            Interlocked.Exchange(ref _failed, 1);
            throw;
        }
        finally
        {
            // Only closes files still open on a failure path; after success FinalizeSegment has
            // already released them.
            foreach (var writer in writers.Values) writer.Dispose();
        }
    }
    /// <summary>
    /// Slots 2 to 8 map to source-1 through source-7.
    /// </summary>
    static string TrackName(int track) => track switch
    {
        0 => "capture",
        1 => "microphone",
        9 => "computer",
        _ => "source-" + (track - 1)
    };
    sealed record Block(int Track, byte[] Bytes, long Microseconds);
    sealed class TrackWriter : IDisposable
    {
        /// <summary>
        /// At 512 MiB the data size and the RIFF size in the header stay within int range.
        /// </summary>
        const int SegmentBytes = 512 * 1024 * 1024;
        /// <summary>
        /// One full block of zero samples, used to pad gaps of up to 1024 frames at a time.
        /// </summary>
        static readonly byte[] Silence = new byte[1024 * 2 * sizeof(short)];
        readonly string _directory;
        readonly string _name;
        readonly List<string> _partials = [];
        FileStream? _file;
        /// <summary>
        /// _segment numbers the files; _bytes counts data bytes in the current file, not including
        /// its header.
        /// </summary>
        int _segment, _bytes;
        /// <summary>
        /// Total frames written across all segments, which is the track's write position.
        /// </summary>
        long _frames;
        internal TrackWriter(string directory, int track)
        {
            _directory = directory;
            _name = TrackName(track);
        }
        internal void Write(byte[] bytes, long timestamp, long origin)
        {
            var elapsedMicroseconds = checked(timestamp - origin);
            // Converts microseconds to frames and rounds half away from zero. For example, 10,000
            // µs gives (480,000,000 + 500,000) / 1,000,000 = 480 frames.
            var targetFrames = checked(elapsedMicroseconds * 48000 + (elapsedMicroseconds >= 0 ? 500_000 : -500_000)) / 1_000_000;
            var inputFrame = 0L;
            // A block that starts before the origin loses its leading frames; a target of -100
            // skips 100 input frames.
            if (targetFrames < 0) inputFrame = Math.Min(1024, -targetFrames);
            targetFrames = Math.Max(0, targetFrames);
            // Frames overlapping audio already written are skipped. With _frames at 2048 and a
            // target of 2000, 48 more input frames are dropped.
            if (targetFrames < _frames) inputFrame += Math.Min(1024 - inputFrame, _frames - targetFrames);
            var gap = Math.Max(0, targetFrames - _frames);
            // A gap over 12,000 frames (250 ms) fails the track instead of being padded with
            // silence.
            const long MaximumClockGapFrames = 48000 / 4;
            if (gap > MaximumClockGapFrames)
                throw new InvalidDataException("Independent audio clock gap exceeds 250ms.");
            while (gap > 0)
            {
                var frames = (int)Math.Min(1024, gap);
                Append(Silence.AsSpan(0, frames * 2 * sizeof(short)));
                _frames += frames;
                gap -= frames;
            }
            // A block that overlaps completely writes nothing.
            if (inputFrame < 1024)
            {
                Append(bytes.AsSpan((int)inputFrame * 2 * sizeof(short)));
                _frames += 1024 - inputFrame;
            }
        }
        void Append(ReadOnlySpan<byte> bytes)
        {
            // A new segment opens on the first write or when the next write would exceed the
            // limit; writes are at most 4096 bytes.
            if (_file is null || _bytes + bytes.Length > SegmentBytes)
            {
                FinalizeSegment();
                // Produces names such as microphone-001.partial.wav; CreateNew throws if the file
                // already exists.
                var path = Path.Combine(_directory, $"{_name}-{++_segment:D3}.partial.wav");
                _file = new(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read, 65536);
                _partials.Add(path);
                _bytes = 0;
                // Writes a placeholder header with zero length, which FinalizeSegment later
                // overwrites.
                _file.Write(Header(0));
            }
            _file.Write(bytes);
            _bytes += bytes.Length;
        }
        internal void FinalizeSegment()
        {
            if (_file is null) return;
            // Rewrites the header with the real data size and flushes to disk before closing.
            _file.Position = 0;
            _file.Write(Header(_bytes));
            _file.Flush(true);
            _file.Dispose();
            _file = null;
        }
        internal void Publish()
        {
            foreach (var partial in _partials)
            {
                var final = partial[..^".partial.wav".Length] + ".wav";
                File.Move(partial, final);
            }
        }
        public void Dispose()
        {
            _file?.Dispose();
            _file = null;
        }
        /// <summary>
        /// Builds the 44-byte PCM WAV header. The RIFF size is the data size plus 36, the format is
        /// 1, there are 2 channels at 48000 Hz, the byte rate is 192000 (48000 × 4) and the block
        /// align is 4.
        /// </summary>
        static byte[] Header(int length)
        {
            var result = new byte[44];
            "RIFF"u8.CopyTo(result);
            BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(4), length + 36);
            "WAVEfmt "u8.CopyTo(result.AsSpan(8));
            BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(16), 16);
            BinaryPrimitives.WriteInt16LittleEndian(result.AsSpan(20), 1);
            BinaryPrimitives.WriteInt16LittleEndian(result.AsSpan(22), 2);
            BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(24), 48000);
            BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(28), 192000);
            BinaryPrimitives.WriteInt16LittleEndian(result.AsSpan(32), 4);
            BinaryPrimitives.WriteInt16LittleEndian(result.AsSpan(34), 16);
            "data"u8.CopyTo(result.AsSpan(36));
            BinaryPrimitives.WriteInt32LittleEndian(result.AsSpan(40), length);
            return result;
        }
    }
}
/// <summary>
/// Holds a rectangle in normalized 0 to 1 frame coordinates, plus an opacity.
/// </summary>
readonly record struct StudioLayout(float X, float Y, float Width, float Height, float Opacity = 1)
{
    /// <summary>
    /// Right and bottom edges may reach 1.001 to absorb float rounding.
    /// </summary>
    public bool IsValid => float.IsFinite(X) && float.IsFinite(Y)
        && float.IsFinite(Width) && float.IsFinite(Height) && float.IsFinite(Opacity)
        && X >= 0 && Y >= 0 && Width > 0 && Height > 0 && X + Width <= 1.001f
        && Y + Height <= 1.001f && Opacity is >= 0 and <= 1;
    /// <summary>
    /// Field 0 to 3 selects X, Y, Width or Height; the percentage is clamped to 0–100.
    /// </summary>
    internal StudioLayout SetPercent(int field, double percentage)
    {
        if (!IsValid || !double.IsFinite(percentage) || field is < 0 or > 3)
            throw new ArgumentException("Invalid picture geometry");
        // X and Y are pulled just below 1 so a nonzero size still fits, and then the size is
        // shrunk to fit.
        var bounded = this with
        {
            X = Math.Min(X, MathF.BitDecrement(1)),
            Y = Math.Min(Y, MathF.BitDecrement(1))
        };
        bounded = bounded with
        {
            Width = Math.Min(Width, 1 - bounded.X),
            Height = Math.Min(Height, 1 - bounded.Y)
        };
        var value = (float)(Math.Clamp(percentage, 0, 100) / 100);
        // For example, with Width 0.26, setting X to 90% clamps it to 0.74. A size keeps a minimum
        // of 0.01 unless less room remains.
        return field switch
        {
            0 => bounded with { X = Math.Clamp(value, 0,
                Math.Min(MathF.BitDecrement(1), Math.Max(0, 1 - bounded.Width))) },
            1 => bounded with { Y = Math.Clamp(value, 0,
                Math.Min(MathF.BitDecrement(1), Math.Max(0, 1 - bounded.Height))) },
            2 => bounded with { Width = Math.Clamp(value,
                Math.Min(0.01f, 1 - bounded.X), 1 - bounded.X) },
            _ => bounded with { Height = Math.Clamp(value,
                Math.Min(0.01f, 1 - bounded.Y), 1 - bounded.Y) }
        };
    }
    /// <summary>
    /// For each axis, -1 drags the left or top edge, 1 drags the right or bottom edge, and 0 leaves
    /// that axis unchanged.
    /// </summary>
    internal StudioLayout Resize(float dx, float dy, int horizontal,
        int vertical, bool keepAspect)
    {
        if (!IsValid || !float.IsFinite(dx) || !float.IsFinite(dy)
            || horizontal is < -1 or > 1 || vertical is < -1 or > 1)
            throw new ArgumentException("Invalid resize gesture");
        // When the left edge is dragged, the right edge stays fixed, so the width can reach at
        // most X + Width.
        var maximumWidth = horizontal < 0 ? X + Width : 1 - X;
        var maximumHeight = vertical < 0 ? Y + Height : 1 - Y;
        if (maximumWidth <= 0 || maximumHeight <= 0)
            throw new ArgumentException("Invalid resize bounds");
        var width = horizontal == 0 ? Width : Math.Clamp(Width + dx * horizontal,
            Math.Min(0.01f, maximumWidth), maximumWidth);
        var height = vertical == 0 ? Height : Math.Clamp(Height + dy * vertical,
            Math.Min(0.01f, maximumHeight), maximumHeight);
        // On a corner drag the larger relative change wins. With a 0.26 × 0.26 box, dx 0.13 and dy
        // 0.026 give scales 0.5 and 0.1, so the result is 0.39 × 0.39 if it fits.
        if (keepAspect && horizontal != 0 && vertical != 0)
        {
            var horizontalScale = dx * horizontal / Width;
            var verticalScale = dy * vertical / Height;
            var maximumScale = Math.Min(maximumWidth / Width, maximumHeight / Height);
            // Keeps both sides at least 0.01 where they already are. The clamp's lower bound is
            // capped by maximumScale so it never exceeds the upper bound.
            var minimumScale = Math.Min(1f, Math.Max(
                Math.Min(.01f, Width) / Width, Math.Min(.01f, Height) / Height));
            var scale = Math.Clamp(1 + (Math.Abs(horizontalScale)
                >= Math.Abs(verticalScale) ? horizontalScale : verticalScale),
                Math.Min(maximumScale, minimumScale), maximumScale);
            width = Width * scale;
            height = Height * scale;
        }
        // Moving X or Y keeps the opposite edge anchored when the left or top edge is dragged.
        return this with
        {
            X = horizontal < 0 ? X + Width - width : X,
            Y = vertical < 0 ? Y + Height - height : Y,
            Width = width,
            Height = height
        };
    }
    /// <summary>
    /// Source 0 fills the frame; sources 1 to 7 are 26% tiles placed near the edges.
    /// </summary>
    public static StudioLayout Default(int source) => source switch
    {
        0 => new(0, 0, 1, 1),
        1 => new(.72f, .68f, .26f, .26f), 2 => new(.02f, .68f, .26f, .26f),
        3 => new(.72f, .03f, .26f, .26f), 4 => new(.02f, .03f, .26f, .26f),
        5 => new(.02f, .35f, .26f, .26f), 6 => new(.37f, .03f, .26f, .26f),
        7 => new(.37f, .68f, .26f, .26f),
        _ => throw new ArgumentOutOfRangeException(nameof(source))
    };
}
sealed class StudioDestination
{
    StudioDestination(Uri endpoint, string streamName)
    {
        Endpoint = endpoint;
        StreamName = streamName;
    }
    internal Uri Endpoint { get; }
    internal string StreamName { get; }
    /// <summary>
    /// When the URI gives no explicit port, rtmps uses 443 and rtmp uses 1935.
    /// </summary>
    internal int Port => Endpoint.IsDefaultPort ? Endpoint.Scheme == "rtmps" ? 443 : 1935 : Endpoint.Port;
    internal string App => Endpoint.AbsolutePath.Trim('/') + Endpoint.Query;
    /// <summary>
    /// Leaves out the app path and the stream name.
    /// </summary>
    public override string ToString() => $"{Endpoint.Scheme}://{Endpoint.Host}:{Port}/[private]";
    public static StudioDestination Parse(string endpoint, string streamName)
    {
        // Rejects user info, fragments and control characters; the stream name may be up to 4096
        // characters and is stored trimmed.
        if (!Uri.TryCreate(endpoint.Trim(), UriKind.Absolute, out var uri)
            || uri.Scheme is not ("rtmp" or "rtmps") || string.IsNullOrEmpty(uri.Host)
            || uri.UserInfo.Length != 0 || uri.Fragment.Length != 0
            || endpoint.Any(char.IsControl) || string.IsNullOrWhiteSpace(streamName)
            || streamName.Length > 4096 || streamName.Any(char.IsControl))
            throw new ArgumentException("Invalid live destination.");
        return new(uri, streamName.Trim());
    }
}

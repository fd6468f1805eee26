/*
 * Writes each selected audio input to its own 48 kHz, 16-bit stereo WAV files in a directory
 * beside the recording. Producer threads call TryOffer with 1024-frame blocks, which a bounded
 * channel hands to the single RunAsync reader. That reader opens a TrackWriter for each track on
 * its first block, and each writer places blocks by their timestamp relative to the origin fixed
 * by SelectProgramOrigin. After CloseAdmission or FinishAsync ends input, RunAsync finalizes and
 * renames the files and writes complete.json; any failure latches Failed.
 */
using System.Buffers.Binary;
using System.Numerics;
using System.Text.Json;
using System.Threading.Channels;

namespace SelvoNor.Studio;

internal sealed class StudioIndependentAudio
{
    private readonly string _directory;
    private readonly uint _mask;
    private readonly Channel<Block> _queue;
    private readonly (int Track, string Source)[] _trackOrder;
    /// <summary>
    /// Stays -1 until the first SelectProgramOrigin call; block timestamps are measured from it.
    /// </summary>
    private long _origin = -1;
    private int _closing;
    /// <summary>
    /// Set by an overflow in TryOffer or by any exception in RunAsync, and never cleared.
    /// </summary>
    private int _failed;
    internal Task Completion { get; }
    internal bool Failed => Volatile.Read(in _failed) != 0 || Completion.IsFaulted;

    internal StudioIndependentAudio(
        string recordingPath,
        uint mask,
        IReadOnlyList<(int Track, string Source)>? trackOrder = null)
    {
        // Only bits 0 to 9 may be set, one per input slot.
        if (mask == 0 || mask >> 10 != 0) throw new ArgumentException(
            "Invalid audio track mask.");
        _directory = Path.GetFullPath(recordingPath) + ".audio-tracks";
        if (Directory.Exists(_directory) || File.Exists(_directory)) throw new
            IOException("Audio track destination exists.");
        _mask = mask;
        _trackOrder = trackOrder?.ToArray() ?? StudioAudioChannelOrder
            .FreezeTrackSlots(Array.Empty<int>(), mask).Select(slot => (
            slot, TrackName(slot))).ToArray();
        StudioAudioChannelOrder.ValidateTrackSlots(_trackOrder.Select(
            value => value.Track), mask);
        // Every track needs a non-blank source id of at most 80 characters, with no control
        // characters, unique under ordinal comparison.
        if (_trackOrder.Any(value => string.IsNullOrWhiteSpace(value.Source) ||
            value.Source.Length > 80 || value.Source.Any(char.IsControl)) ||
            _trackOrder.Select(value => value.Source).Distinct(
            StringComparer.Ordinal).Count() != _trackOrder.Length) throw new
            ArgumentException("Invalid independent audio identity plan.");
        // TryWrite ignores the Wait mode, so once 128 blocks are waiting, a further offer fails
        // the recording instead of blocking.
        _queue = Channel.CreateBounded<Block>(new BoundedChannelOptions(128)
        {
            SingleReader = true,
            SingleWriter = false,
            FullMode = BoundedChannelFullMode.Wait,
            AllowSynchronousContinuations = false,
        });
        Completion = Task.Run(RunAsync);
    }

    internal void SelectProgramOrigin(long microseconds)
    {
        if (microseconds < 0) throw new ArgumentException(
            "Invalid recording origin.");
        // Only the first call takes effect; later origins are ignored.
        Interlocked.CompareExchange(ref _origin, microseconds, -1);
    }

    /// <summary>
    /// Returns false only on failure or a malformed block. Closed admission, unmasked tracks and
    /// blocks before the origin are dropped but still count as success.
    /// </summary>
    internal bool TryOffer(int track, byte[] bytes, long microseconds)
    {
        if (Failed) return false;
        if (Volatile.Read(in _closing) != 0) return true;
        if (track is < 0 or >= 10 || (_mask & (1 << track)) == 0) return true;
        if (microseconds < 0 || bytes.Length != 4096) return false;
        long origin = Interlocked.Read(in _origin);
        // 21_334 µs is about 1024 frames at 48 kHz, so a block that ends at or before the origin
        // is dropped, as is every block offered before an origin exists.
        if (origin < 0 || microseconds + 21_334 <= origin) return true;
        if (_queue.Writer.TryWrite(new Block(track, bytes, microseconds))) return true;
        // A full queue during closing is put down to the race with CloseAdmission, not to
        // overflow.
        if (Volatile.Read(in _closing) != 0) return !Failed;
        Interlocked.Exchange(ref _failed, 1);
        _queue.Writer.TryComplete();
        return false;
    }

    internal void CloseAdmission()
    {
        if (Interlocked.Exchange(ref _closing, 1) != 0) return;
        _queue.Writer.TryComplete();
    }

    internal async Task FinishAsync()
    {
        CloseAdmission();
        // WaitAsync throws a TimeoutException after five seconds and rethrows any fault of the
        // reader.
        await Completion.WaitAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
    }

    private async Task RunAsync()
    {
        var writers = new Dictionary<int, TrackWriter>();
        try
        {
            Directory.CreateDirectory(_directory);
            await foreach (var block in _queue.Reader.ReadAllAsync()
                .ConfigureAwait(false))
            {
                if (Failed) throw new IOException("Independent audio mailbox overflow.");
                if (!writers.TryGetValue(block.Track, out var writer))
                    writers.Add(block.Track, writer = new TrackWriter(_directory, block.Track));
                writer.Write(block.Bytes, block.Microseconds, Interlocked.Read(
                    in _origin));
            }
            // Every masked track must have sent at least one block; for example, mask 0b1000000011
            // needs three writers.
            if (Volatile.Read(in _failed) != 0 || writers.Count != BitOperations.PopCount(
                _mask)) throw new IOException("Independent tracks are incomplete.");
            // All headers are finalized and flushed before any file is renamed, so .wav names
            // appear only once every track is complete.
            foreach (var writer in writers.Values) writer.FinalizeSegment();
            foreach (var writer in writers.Values) writer.Publish();
            var completion = new
            {
                schema = "pcm_s16le",
                sample_rate_hertz = 48_000,
                channels_per_source = 2,
                downmix_policy = "post_gain_per_input",
                input_mask = _mask,
                tracks = _trackOrder.Select((track, index) => new
                {
                    required_index = index + 1,
                    channel_start = track.Track,
                    source_id = track.Source,
                    display_name = TrackName(track.Track),
                }).ToArray(),
            };
            await File.WriteAllTextAsync(Path.Combine(_directory, "complete.json"),
                JsonSerializer.Serialize(completion)).ConfigureAwait(false);
        }
        catch
        {
            Interlocked.Exchange(ref _failed, 1);
            throw;
        }
        finally
        {
            // After a failure, the open segment is closed with its zero-length placeholder header,
            // and files keep their .partial.wav names.
            foreach (var writer in writers.Values) writer.Dispose();
        }
    }

    /// <summary>
    /// Slot 3, for example, is named source-2.
    /// </summary>
    private static string TrackName(int track) => track switch
    {
        0 => "capture",
        1 => "microphone",
        9 => "computer",
        _ => "source-" + (track - 1).ToString()
    };

    private sealed record Block(int Track, byte[] Bytes, long Microseconds);

    private sealed class TrackWriter : IDisposable
    {
        private const int SegmentBytes = 512 * 1024 * 1024;
        /// <summary>
        /// One 1024-frame block of 16-bit stereo silence.
        /// </summary>
        private static readonly byte[] Silence = new byte[4096];
        private readonly string _directory;
        private readonly string _name;
        private readonly List<string> _partials = [];
        private FileStream? _file;
        private int _segment;
        private int _bytes;
        private long _frames;

        internal TrackWriter(string directory, int track)
        {
            _directory = directory;
            _name = TrackName(track);
        }

        internal void Write(byte[] bytes, long timestamp, long origin)
        {
            // Converts the offset in microseconds to 48 kHz frames, rounding half away from zero.
            // For example, 10_000 µs gives 480 frames, and -5_000 µs gives -240, so 240 leading
            // frames are skipped.
            long delta = checked(timestamp - origin);
            long exact = checked(checked(delta * 48_000) + (delta >= 0 ? 500_000 :
                -500_000)) / 1_000_000;
            int leading = (int)Math.Min(1024, Math.Max(0, -exact));
            exact = Math.Max(0, exact);
            // Frames that overlap audio already written are also skipped. With 2048 frames written
            // and the block at frame 2000, 48 frames are dropped and 976 are appended.
            if (exact < _frames) leading += (int)Math.Min(1024 - leading,
                _frames - exact);
            long gap = Math.Max(0, exact - _frames);
            // 12_000 frames is 250 ms at 48 kHz; smaller gaps are filled with silence in chunks of
            // at most 1024 frames.
            if (gap > 12_000) throw new InvalidDataException(
                "Independent audio clock gap exceeds 250ms.");
            while (gap > 0)
            {
                int frames = (int)Math.Min(1024, gap);
                Append(Silence.AsSpan(0, frames * 4));
                _frames += frames;
                gap -= frames;
            }
            if (leading < 1024)
            {
                Append(bytes.AsSpan(leading * 4));
                _frames += 1024 - leading;
            }
        }

        private void Append(ReadOnlySpan<byte> bytes)
        {
            // Starts a new numbered segment when none is open or the write would pass 512 MiB, and
            // writes a zero-length header that FinalizeSegment rewrites; CreateNew fails on an
            // existing file.
            if (_file is null || _bytes + bytes.Length > SegmentBytes)
            {
                FinalizeSegment();
                string path = Path.Combine(_directory, _name + "-" + (++_segment)
                    .ToString("D3") + ".partial.wav");
                _file = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite,
                    FileShare.Read, 65536);
                _partials.Add(path);
                _bytes = 0;
                _file.Write(Header(0));
            }
            _file.Write(bytes);
            _bytes += bytes.Length;
        }

        internal void FinalizeSegment()
        {
            if (_file is null) return;
            // Rewrites the header with the real data length and forces it to disk before closing.
            _file.Position = 0;
            _file.Write(Header(_bytes));
            _file.Flush(true);
            _file.Dispose();
            _file = null;
        }

        internal void Publish()
        {
            foreach (string partial in _partials)
            {
                // Strips .partial.wav, so microphone-001.partial.wav becomes microphone-001.wav.
                string final = partial[..^".partial.wav".Length] + ".wav";
                File.Move(partial, final);
            }
        }

        public void Dispose()
        {
            _file?.Dispose();
            _file = null;
        }

        private static byte[] Header(int length)
        {
            // Builds a standard 44-byte PCM header: the RIFF size is the data length plus 36, with
            // 2 channels, 48 kHz, 192_000 bytes per second and 4-byte frames of 16-bit samples.
            var header = new byte[44];
            "RIFF"u8.CopyTo(header);
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), length + 36);
            "WAVEfmt "u8.CopyTo(header.AsSpan(8));
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(16), 16);
            BinaryPrimitives.WriteInt16LittleEndian(header.AsSpan(20), 1);
            BinaryPrimitives.WriteInt16LittleEndian(header.AsSpan(22), 2);
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(24), 48_000);
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(28), 192_000);
            BinaryPrimitives.WriteInt16LittleEndian(header.AsSpan(32), 4);
            BinaryPrimitives.WriteInt16LittleEndian(header.AsSpan(34), 16);
            "data"u8.CopyTo(header.AsSpan(36));
            BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(40), length);
            return header;
        }
    }
}

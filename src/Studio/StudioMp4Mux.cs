/*
 * Writes an MP4 file in one pass: an ftyp, then a 64-bit mdat to which every video and audio
 * sample is appended as it arrives. FinalizeFile then patches the mdat size and writes a moov
 * after it. Configuration packets only update the StudioFlv state, which yields the avcC record
 * and the AudioSpecificConfig. Each Track keeps the file offset, size, time and key flag of every
 * sample, and Trak turns these into the sample tables.
 */
using System.Buffers.Binary;
using System.Text;

namespace SelvoNor.Studio;

/// <summary>
/// The program recording's MP4 file: the packets the session routes (kind 0 AVC access unit,
/// 1 raw AAC, 2 AVC configuration, 3 AAC configuration), framed by <see cref="StudioFlv"/> as the
/// live output frames them, written as samples into one mdat, and the sample tables in moov after
/// the last one. Samples keep the four-byte NAL length prefixes of the FLV framing (avc1 with avcC).
/// </summary>
internal sealed class StudioMp4Mux : IStudioRecordMux
{
    private const int VideoTimescale = 90_000;

    private sealed class Track
    {
        internal readonly List<(long Offset, int Size, long Time100ns, bool Key)> Samples = new();
        /// <summary>
        /// This holds the last positive duration seen, which becomes the length of the final
        /// sample.
        /// </summary>
        internal long LastDuration100ns;
    }

    private readonly FileStream _file;
    private readonly int _width, _height;
    private readonly Track _video = new(), _audio = new();
    private readonly StudioFlv _flv = new();
    /// <summary>
    /// The stored configurations begin with FLV tag header bytes, five for video and two for audio;
    /// slicing them off leaves the avcC record and the AudioSpecificConfig.
    /// </summary>
    private byte[]? AvcC => _flv.VideoConfiguration?[5..];
    private byte[]? Asc => _flv.AudioConfiguration?[2..];
    private readonly long _mdatStart;
    private bool _finalized;

    internal StudioMp4Mux(string path, int width, int height)
    {
        _width = width;
        _height = height;
        // CreateNew throws if the path already exists, so no file is overwritten.
        _file = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read);
        var ftyp = Box("ftyp", Encoding.ASCII.GetBytes("isom"), U32(512), Encoding.ASCII.GetBytes("isomiso2avc1mp41"));
        _file.Write(ftyp);
        _mdatStart = _file.Position;
        // A 64-bit mdat whose size is filled in when the file is finalized.
        _file.Write([0, 0, 0, 1, (byte)'m', (byte)'d', (byte)'a', (byte)'t', 0, 0, 0, 0, 0, 0, 0, 0]);
    }

    public void Write(byte[] bytes, int kind, long time100ns, long duration100ns, bool keyframe)
    {
        ObjectDisposedException.ThrowIf(_finalized, this);
        switch (kind)
        {
            case 2:
                _flv.SetVideoConfiguration(bytes);
                return;
            case 3:
                _flv.SetAudioConfiguration(bytes);
                return;
            case 0:
                // Slicing off the five-byte FLV video header leaves the NAL units with their
                // four-byte length prefixes, which is the NAL length size the avcC record
                // declares.
                Append(_video, _flv.Video(bytes, keyframe).AsSpan(5), time100ns, duration100ns, keyframe);
                return;
            case 1:
                Append(_audio, StudioFlv.Audio(bytes).AsSpan(2), time100ns, duration100ns, true);
                return;
        }
    }

    private void Append(Track track, ReadOnlySpan<byte> sample, long time100ns, long duration100ns, bool key)
    {
        if (track.Samples.Count != 0 && time100ns < track.Samples[^1].Time100ns)
            throw new InvalidDataException("Program samples must not go back in time.");
        // The offset is taken before the write, so it points at the sample's first byte inside
        // mdat.
        track.Samples.Add((_file.Position, sample.Length, time100ns, key));
        if (duration100ns > 0) track.LastDuration100ns = duration100ns;
        _file.Write(sample);
    }

    public void FinalizeFile()
    {
        if (_finalized) return;
        // A file is finalized only if it has at least one video sample and a video configuration;
        // audio without its configuration is left out.
        if (_video.Samples.Count == 0 || AvcC is null) throw new InvalidDataException("The recording holds no video.");
        long end = _file.Position;
        _file.Position = _mdatStart + 8;
        Span<byte> size = stackalloc byte[8];
        // The largesize counts the 16-byte header and every sample: for example, samples of 1,000
        // bytes in total give end - _mdatStart = 1,016.
        BinaryPrimitives.WriteInt64BigEndian(size, end - _mdatStart);
        _file.Write(size);
        _file.Position = end;
        var tracks = new List<byte[]> { VideoTrack() };
        if (_audio.Samples.Count != 0 && Asc is not null) tracks.Add(AudioTrack());
        long duration100ns = Math.Max(Duration100ns(_video), Duration100ns(_audio));
        // The movie timescale is 1000, so the duration is the 100 ns value divided by 10,000; the
        // last field is the next free track id.
        var mvhd = FullBox("mvhd", 0, U32(0), U32(0), U32(1000), U32((uint)(duration100ns / 10_000)),
            U32(0x00010000), U16(0x0100), new byte[10], Matrix(), new byte[24], U32((uint)tracks.Count + 1));
        _file.Write(Box("moov", [mvhd, .. tracks]));
        _file.Flush(true);
        _finalized = true;
    }

    public void Dispose() => _file.Dispose();

    /// <summary>
    /// This is the span from the first to the last sample time plus the final sample's duration:
    /// samples at 0 and 9,000,000 with a last duration of 333,333 give 9,333,333.
    /// </summary>
    private static long Duration100ns(Track track) => track.Samples.Count == 0 ? 0 :
        track.Samples[^1].Time100ns - track.Samples[0].Time100ns + track.LastDuration100ns;

    private byte[] VideoTrack()
    {
        // The avc1 sample entry holds data reference 1, the frame size, 72 dpi in 16.16 format,
        // one frame per sample, depth 24 and pre_defined -1, followed by the avcC box.
        var avc1 = Box("avc1", new byte[6], U16(1), new byte[16], U16((ushort)_width), U16((ushort)_height),
            U32(0x00480000), U32(0x00480000), U32(0), U16(1), new byte[32], U16(0x18), U16(0xffff), Box("avcC", AvcC!));
        var keys = _video.Samples.Select((sample, index) => (sample.Key, index)).Where(value => value.Key)
            .Select(value => U32((uint)value.index + 1)).ToArray();
        var stss = FullBox("stss", 0, [U32((uint)keys.Length), .. keys]);
        return Trak(1, _video, VideoTimescale, "vide", Box("vmhd", [0, 0, 0, 1], new byte[8]), avc1, stss, _width, _height);
    }

    private byte[] AudioTrack()
    {
        var asc = Asc!;
        // The AudioSpecificConfig holds a 5-bit object type, then a 4-bit rate index and a 4-bit
        // channel setting. For example, bytes 0x11 0x90 give index 3, which is 48,000 Hz, and 2
        // channels.
        int rateIndex = asc.Length >= 2 ? ((asc[0] & 7) << 1) | (asc[1] >> 7) : 4;
        int[] rates = [96000, 88200, 64000, 48000, 44100, 32000, 24000, 22050, 16000, 12000, 11025, 8000, 7350];
        int rate = rateIndex < rates.Length ? rates[rateIndex] : 48000;
        int channels = asc.Length >= 2 ? (asc[1] >> 3) & 15 : 2;
        var decoderSpecific = Descriptor(5, asc);
        // Object type 0x40 is MPEG-4 audio and 0x15 marks an audio stream; the buffer size and
        // both bitrates are written as zero.
        var decoderConfig = Descriptor(4, [0x40, 0x15, 0, 0, 0, .. U32(0), .. U32(0), .. decoderSpecific]);
        var es = Descriptor(3, [0, 0, 0, .. decoderConfig, .. Descriptor(6, [2])]);
        // The rate is stored in 16.16 fixed point, and this same rate is the track's timescale.
        var mp4a = Box("mp4a", new byte[6], U16(1), new byte[8], U16((ushort)Math.Max(channels, 1)), U16(16), new byte[4],
            U32((uint)rate << 16), FullBox("esds", 0, es));
        return Trak(2, _audio, rate, "soun", FullBox("smhd", 0, new byte[4]), mp4a, null, 0, 0);
    }

    private static byte[] Trak(uint id, Track track, int timescale, string handler, byte[] mediaHeader, byte[] entry,
        byte[]? stss, int width, int height)
    {
        long Scale(long time100ns) => time100ns * timescale / 10_000_000;
        var samples = track.Samples;
        var deltas = new List<(uint Count, uint Delta)>();
        for (int index = 0; index < samples.Count; index++)
        {
            // Each delta is the difference of two positions scaled from the first sample, so
            // rounding errors never add up. At 90 kHz, times of 0, 333,333 and 666,667 with a last
            // duration of 333,333 give deltas of 2,999, 3,001 and 3,000.
            long next = index + 1 < samples.Count ? Scale(samples[index + 1].Time100ns - samples[0].Time100ns)
                : Scale(samples[index].Time100ns - samples[0].Time100ns + track.LastDuration100ns);
            uint delta = (uint)Math.Max(0, next - Scale(samples[index].Time100ns - samples[0].Time100ns));
            if (deltas.Count != 0 && deltas[^1].Delta == delta) deltas[^1] = (deltas[^1].Count + 1, delta);
            else deltas.Add((1, delta));
        }
        long duration = Scale(Duration100ns(track));
        var stts = FullBox("stts", 0, [U32((uint)deltas.Count), .. deltas.Select(value => (byte[])[.. U32(value.Count), .. U32(value.Delta)])]);
        // There is one sample per chunk, so co64 lists one 64-bit offset for every sample.
        var stsc = FullBox("stsc", 0, U32(1), U32(1), U32(1), U32(1));
        var stsz = FullBox("stsz", 0, [U32(0), U32((uint)samples.Count), .. samples.Select(sample => U32((uint)sample.Size))]);
        var co64 = FullBox("co64", 0, [U32((uint)samples.Count), .. samples.Select(sample => U64(sample.Offset))]);
        var stbl = Box("stbl", [FullBox("stsd", 0, U32(1), entry), stts, .. stss is null ? Array.Empty<byte[]>() : [stss], stsc, stsz, co64]);
        var dinf = Box("dinf", FullBox("dref", 0, U32(1), FullBox("url ", 1)));
        var minf = Box("minf", mediaHeader, dinf, stbl);
        var mdhd = FullBox("mdhd", 0, U32(0), U32(0), U32((uint)timescale), U32((uint)duration), U16(0x55c4), U16(0));
        var hdlr = FullBox("hdlr", 0, U32(0), Encoding.ASCII.GetBytes(handler), new byte[12],
            Encoding.ASCII.GetBytes(handler == "vide" ? "VideoHandler\0" : "SoundHandler\0"));
        // Flags 3 mark the track as enabled and in the movie. The duration is in milliseconds,
        // volume is 1.0 only for sound, and width and height are in 16.16 fixed point.
        var tkhd = FullBox("tkhd", 3, U32(0), U32(0), U32(id), U32(0), U32((uint)(Duration100ns(track) / 10_000)), new byte[8],
            U16(0), U16(0), U16(handler == "soun" ? (ushort)0x0100 : (ushort)0), U16(0), Matrix(),
            U32((uint)width << 16), U32((uint)height << 16));
        return Box("trak", tkhd, Box("mdia", mdhd, hdlr, minf));
    }

    /// <summary>
    /// This is the identity matrix: 1.0 in 16.16 for the scale entries and 1.0 in 2.30 for the last
    /// entry.
    /// </summary>
    private static byte[] Matrix() => [.. U32(0x00010000), .. U32(0), .. U32(0), .. U32(0), .. U32(0x00010000), .. U32(0),
        .. U32(0), .. U32(0), .. U32(0x40000000)];

    /// <summary>
    /// The length uses the four-byte expandable form, with continuation bits set on the first three
    /// bytes.
    /// </summary>
    private static byte[] Descriptor(byte tag, byte[] body) =>
        [tag, 0x80, 0x80, 0x80, (byte)body.Length, .. body];

    private static byte[] Box(string type, params byte[][] parts)
    {
        int length = 8 + parts.Sum(part => part.Length);
        var box = new byte[length];
        BinaryPrimitives.WriteUInt32BigEndian(box, (uint)length);
        Encoding.ASCII.GetBytes(type, box.AsSpan(4));
        int offset = 8;
        foreach (var part in parts) { part.CopyTo(box, offset); offset += part.Length; }
        return box;
    }

    private static byte[] FullBox(string type, uint flags, params byte[][] parts) =>
        Box(type, [U32(flags & 0xffffff), .. parts]);

    private static byte[] U16(ushort value) { var bytes = new byte[2]; BinaryPrimitives.WriteUInt16BigEndian(bytes, value); return bytes; }
    private static byte[] U32(uint value) { var bytes = new byte[4]; BinaryPrimitives.WriteUInt32BigEndian(bytes, value); return bytes; }
    private static byte[] U64(long value) { var bytes = new byte[8]; BinaryPrimitives.WriteInt64BigEndian(bytes, value); return bytes; }
}

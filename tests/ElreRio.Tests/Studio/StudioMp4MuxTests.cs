/*
 * Muxes four video and four audio samples into a temporary MP4 file. It then walks the box tree by
 * hand to confirm that the sample tables point at the bytes written. The second test checks that
 * the muxer refuses a bad timestamp and refuses to finalize without video configuration.
 */
using System.Buffers.Binary;
using System.Text;
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioMp4MuxTests
{
    // The encoder's packets as the session routes them: Annex B SPS and PPS, then length-prefixed access units.
    private static readonly byte[] AvcConfig = [0, 0, 0, 1, 0x67, 0x64, 0, 0x28, 0, 0, 0, 1, 0x68, 0xee];
    // AudioSpecificConfig: AAC-LC, 48 kHz (index 3), stereo.
    private static readonly byte[] AacConfig = [0x11, 0x90];

    /// <summary>
    /// One length-prefixed two-byte unit of type 5, whose last byte records the frame number.
    /// </summary>
    private static byte[] Video(byte fill) => [0, 0, 0, 2, 0x65, fill];
    private static byte[] Audio(byte fill) => [fill, fill, fill];

    /// <summary>
    /// Lists the sibling boxes between start and end. Each box begins with a 32-bit big-endian size
    /// and a 4-character type. Size 1 means a 64-bit size follows the type.
    /// </summary>
    private static List<(string Type, long Start, long Size)> Boxes(byte[] file, long start, long end)
    {
        var boxes = new List<(string, long, long)>();
        while (start + 8 <= end)
        {
            long size = BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan((int)start));
            string type = Encoding.ASCII.GetString(file, (int)start + 4, 4);
            if (size == 1) size = BinaryPrimitives.ReadInt64BigEndian(file.AsSpan((int)start + 8));
            boxes.Add((type, start, size));
            start += size;
        }
        return boxes;
    }

    /// <summary>
    /// Descends one box type per path step. header is how many bytes to skip from a box's start to
    /// its first child: 8 for a plain box, and 16 after stsd to skip its version, flags and entry
    /// count.
    /// </summary>
    private static (string Type, long Start, long Size) Find(byte[] file, (string, long Start, long Size) parent, int header, params string[] path)
    {
        var current = parent;
        foreach (var type in path)
        {
            current = Boxes(file, current.Start + header, current.Start + current.Size).Single(box => box.Type == type);
            header = type switch { "stsd" => 16, _ => 8 };
        }
        return current;
    }

    [Fact]
    public void Recording_is_an_mp4_whose_tables_point_at_each_sample()
    {
        var path = Path.Combine(Path.GetTempPath(), $"studio-mux-{Guid.NewGuid():N}.mp4");
        try
        {
            using (var mux = new StudioMp4Mux(path, 1280, 720))
            {
                // Kinds 2 and 3 carry the video and audio configuration, and neither adds a
                // sample.
                mux.Write(AvcConfig, 2, 0, 0, false);
                mux.Write(AacConfig, 3, 0, 0, false);
                for (int frame = 0; frame < 4; frame++)
                {
                    // Frames 0 and 2 are keyframes, 333_333 µs apart.
                    mux.Write(Video((byte)frame), 0, frame * 333_333L, 333_333, frame % 2 == 0);
                    mux.Write(Audio((byte)(0x40 + frame)), 1, frame * 213_333L, 213_333, false);
                }
                mux.FinalizeFile();
            }
            var file = File.ReadAllBytes(path);

            var top = Boxes(file, 0, file.Length);
            // moov comes after mdat, since its tables are written only when the file is finalized.
            Assert.Equal(["ftyp", "mdat", "moov"], top.Select(box => box.Type));
            // The box sizes add up to the file length, so nothing trails the last box.
            Assert.Equal(file.Length, top.Sum(box => box.Size));
            var traks = Boxes(file, top[2].Start + 8, top[2].Start + top[2].Size).Where(box => box.Type == "trak").ToList();
            Assert.Equal(2, traks.Count);

            var stbl = Find(file, traks[0], 8, "mdia", "minf", "stbl");
            var stsz = Find(file, stbl, 8, "stsz");
            var co64 = Find(file, stbl, 8, "co64");
            var stss = Find(file, stbl, 8, "stss");
            // Offset 16 skips the header, version, flags and the fixed sample size, landing on the
            // sample count, which is 4.
            Assert.Equal(4u, BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan((int)stsz.Start + 16)));
            Assert.Equal(2u, BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan((int)stss.Start + 12)));
            // Offset 12 holds the entry count (2). Offsets 16 and 20 hold the entries, and the
            // second one is sample 3 (1-based), which is frame 2.
            Assert.Equal(3u, BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan((int)stss.Start + 20)));
            // The third video sample is the length-prefixed NAL of frame 2.
            long offset = BinaryPrimitives.ReadInt64BigEndian(file.AsSpan((int)co64.Start + 16 + 2 * 8));
            // The sample keeps its length prefix in the file, as MP4 stores H.264.
            Assert.Equal(new byte[] { 0, 0, 0, 2, 0x65, 2 }, file.AsSpan((int)offset, 6).ToArray());
            var avcC = Find(file, stbl, 8, "stsd", "avc1");
            // Inside avc1 the width sits at offset 32, after the header, 6 reserved bytes, the
            // data reference index and 16 pre-defined bytes.
            Assert.Equal(1280, BinaryPrimitives.ReadUInt16BigEndian(file.AsSpan((int)avcC.Start + 32)));

            var audio = Find(file, traks[1], 8, "mdia", "minf", "stbl");
            var audioOffsets = Find(file, audio, 8, "co64");
            long first = BinaryPrimitives.ReadInt64BigEndian(file.AsSpan((int)audioOffsets.Start + 16));
            Assert.Equal(new byte[] { 0x40, 0x40, 0x40 }, file.AsSpan((int)first, 3).ToArray());
            var mdhd = Find(file, traks[1], 8, "mdia", "mdhd");
            // In a version 0 mdhd the timescale sits at offset 20. Here it is 48000, from
            // sample-rate index 3 of the AAC config.
            Assert.Equal(48000u, BinaryPrimitives.ReadUInt32BigEndian(file.AsSpan((int)mdhd.Start + 20)));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void A_recording_without_video_configuration_is_not_finalized()
    {
        var path = Path.Combine(Path.GetTempPath(), $"studio-mux-{Guid.NewGuid():N}.mp4");
        try
        {
            using var mux = new StudioMp4Mux(path, 1920, 1080);
            mux.Write(Video(1), 0, 0, 333_333, true);
            // A negative timestamp is refused with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => mux.Write(Video(2), 0, -1, 333_333, false));
            // No video configuration was ever written, so finalizing fails.
            Assert.Throws<InvalidDataException>(mux.FinalizeFile);
        }
        finally
        {
            // The using declaration disposes the muxer when the try block ends, before this delete
            // runs.
            File.Delete(path);
        }
    }
}

/*
 * Checks conversion between H.264 Annex B data, which uses start codes, and the length-prefixed
 * form used by FLV tags and MP4 samples. It also checks FLV wrapping of AAC packets.
 */
using SelvoNor.Studio;

namespace ElreRio.Tests.Studio;

public class StudioMediaFramingTests
{
    /// <summary>
    /// In H.264 the low five bits of the first byte give the unit type: 7 is SPS, 8 is PPS and 5 is
    /// an IDR slice.
    /// </summary>
    private static readonly byte[] Sps = [0x67, 0x64, 0x00, 0x1f, 0xac];
    private static readonly byte[] Pps = [0x68, 0xee, 0x3c, 0x80];
    private static readonly byte[] Idr = [0x65, 0x88, 0x84, 0x00, 0x10];

    /// <summary>
    /// Puts a four-byte 00 00 00 01 start code in front of each unit.
    /// </summary>
    private static byte[] AnnexB(params byte[][] nals) =>
        nals.SelectMany(nal => new byte[] { 0, 0, 0, 1 }.Concat(nal)).ToArray();

    [Fact]
    public void Flv_builds_the_sequence_header_from_in_band_parameter_sets()
    {
        var flv = new StudioFlv();
        byte[] tag = flv.Video(AnnexB(Sps, Pps, Idr), keyFrame: true);

        // The picture tag carries only the IDR slice with a four-byte length.
        Assert.Equal(new byte[] { 0x17, 1, 0, 0, 0, 0, 0, 0, 5 }.Concat(Idr), tag);
        var header = flv.VideoConfiguration!;
        // 0x17 with packet type 0 is the sequence header. Then come version 1, profile 0x64,
        // compatibility 0, level 0x1f, 0xff for four-byte lengths, 0xe1 for one SPS, and SPS
        // length 5.
        Assert.Equal(new byte[] { 0x17, 0, 0, 0, 0, 1, 0x64, 0x00, 0x1f, 0xff, 0xe1, 0, 5 }, header[..13]);
        // The MP4 framing reads the same header back as Annex B parameter sets.
        Assert.Equal(AnnexB(Sps, Pps), StudioMp4Framing.Header(header));
    }

    [Fact]
    public void Mp4_turns_length_prefixed_units_into_start_codes()
    {
        var flv = new StudioFlv();
        byte[] tag = flv.Video(AnnexB(Idr, Idr), keyFrame: false);
        // 0x27 marks an inter frame, because keyFrame was false.
        Assert.Equal(0x27, tag[0]);
        Assert.Equal(AnnexB(Idr, Idr), StudioMp4Framing.Video(tag));
    }

    [Fact]
    public void Mp4_rejects_a_length_that_overruns_the_unit()
    {
        // The length field says 9 bytes, but only 2 follow.
        byte[] tag = [0x27, 1, 0, 0, 0, 0, 0, 0, 9, 0x41, 0x9a];
        Assert.Throws<InvalidDataException>(() => StudioMp4Framing.Video(tag));
    }

    [Fact]
    public void Mp4_header_needs_a_pps()
    {
        // The SPS is present, but the PPS count byte is 0.
        byte[] header = [0x17, 0, 0, 0, 0, 1, 0x64, 0, 0x1f, 0xff, 0xe1, 0, 5, .. Sps, 0];
        Assert.Throws<InvalidDataException>(() => StudioMp4Framing.Header(header));
    }

    [Fact]
    public void Flv_audio_wraps_raw_aac_and_rejects_empty_packets()
    {
        // 0xaf is the FLV sound byte for AAC. The next byte is 1 for raw frames and 0 for the
        // AudioSpecificConfig.
        Assert.Equal(new byte[] { 0xaf, 1, 0x21, 0x10 }, StudioFlv.Audio([0x21, 0x10]));
        Assert.Throws<InvalidDataException>(() => StudioFlv.Audio([]));
        var flv = new StudioFlv();
        flv.SetAudioConfiguration([0x11, 0x90]);
        Assert.Equal(new byte[] { 0xaf, 0, 0x11, 0x90 }, flv.AudioConfiguration);
    }

    [Fact]
    public void Nal_splitting_reads_length_prefixed_input_as_is()
    {
        // Lengths 2 and 5 are read as given, with no search for start codes.
        byte[] prefixed = [0, 0, 0, 2, 0x09, 0xf0, 0, 0, 0, 5, .. Idr];
        var nals = StudioFlv.SplitNalUnits(prefixed);
        Assert.Equal(2, nals.Count);
        Assert.Equal(Idr, nals[1]);
    }
}

/*
 * Converts FLV-wrapped H.264 data into Annex B byte streams. Header unpacks the decoder
 * configuration record into SPS and PPS units, each prefixed with a start code. Video rewrites
 * each 4-byte length prefix of an access unit as a 00 00 00 01 start code. Malformed input throws
 * InvalidDataException instead of returning partial output.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace SelvoNor.Studio;

internal static class StudioMp4Framing
{
    internal static byte[] Header(ReadOnlySpan<byte> flvConfiguration)
    {
        if (flvConfiguration.Length is < 12 or > 65541 ||
            flvConfiguration[0] != 0x17 || flvConfiguration[1] != 0 ||
            flvConfiguration[5] != 1)
            throw new InvalidDataException("Invalid Program AVC configuration.");
        var avc = flvConfiguration[5..];
        // The low two bits hold the NAL length size minus one. Only 3, meaning 4-byte lengths, is
        // accepted, which matches the 4-byte prefixes Video reads.
        if ((avc[4] & 3) != 3)
            throw new InvalidDataException("Unsupported AVC NAL length size.");
        using var output = new MemoryStream();
        int offset = 6, sps = avc[5] & 31;
        if (sps == 0) throw new InvalidDataException("Missing Program SPS.");
        for (int i = 0; i < sps; i++) Parameter(avc, ref offset, 7, output);
        if (offset >= avc.Length)
            throw new InvalidDataException("Missing Program PPS.");
        // The SPS count used only its low five bits, but the PPS count byte is used whole.
        int pps = avc[offset++];
        if (pps == 0)
            throw new InvalidDataException("Missing Program PPS.");
        for (int i = 0; i < pps; i++) Parameter(avc, ref offset, 8, output);
        if (offset != avc.Length)
            throw new InvalidDataException("Unexpected AVC configuration extension.");
        return output.ToArray();
    }
    static void Parameter(
        ReadOnlySpan<byte> avc,
        ref int position,
        int type,
        Stream destination
    )
    {
        if (position + 2 > avc.Length)
            throw new InvalidDataException("Truncated Program parameter set.");
        int length = BinaryPrimitives.ReadUInt16BigEndian(avc[position..]); position += 2;
        // The length is checked against the bytes left before slicing, and the NAL header's low
        // five bits must equal the expected type. The running output must also stay within 65536
        // bytes.
        if (length < 1 || length > avc.Length - position ||
            (avc[position] & 31) != type || destination.Length + length + 4 > 65536)
            throw new InvalidDataException("Invalid Program parameter set.");
        destination.Write([0, 0, 0, 1]);
        destination.Write(avc.Slice(position, length));
        position += length;
    }
    internal static byte[] Video(ReadOnlySpan<byte> flvVideo)
    {
        if (flvVideo.Length is < 10 or > 2_097_157 || flvVideo[1] != 1 ||
            flvVideo[2] != 0 || flvVideo[3] != 0 || flvVideo[4] != 0)
            throw new InvalidDataException("Invalid Program AVC access unit.");
        var avc = flvVideo[5..];
        int source = 0, units = 0;
        var converted = new byte[avc.Length];
        while (source + 4 <= avc.Length)
        {
            int length = BinaryPrimitives.ReadInt32BigEndian(avc[source..]);
            if (++units > 1024 || length < 1 || length > avc.Length - source - 4)
                throw new InvalidDataException("Invalid Program AVC access unit length.");
            // The new array is zero-filled, so setting only the fourth prefix byte yields 00 00 00
            // 01. For example, a 5-byte unit followed by a 3-byte unit (16 bytes in all) gets 1 at
            // indexes 3 and 12.
            converted[source + 3] = 1;
            avc.Slice(source + 4, length).CopyTo(converted.AsSpan(source + 4));
            source += length + 4;
        }
        // Trailing bytes too few to form a prefix leave source short of the end and are rejected
        // here.
        if (source != avc.Length)
            throw new InvalidDataException("Incomplete Program AVC access unit.");
        return converted;
    }
}

/*
 * Builds FLV tag bodies for H.264 video and AAC audio. The Set methods keep sequence-header bodies
 * ready, while Video and Audio wrap single frames. SplitNalUnits accepts 4-byte length-prefixed or
 * Annex B start-code data. Video passes its units to RememberParameters, then writes them back out
 * length-prefixed, dropping SPS, PPS and delimiter units.
 */
using System.Buffers.Binary;

namespace SelvoNor.Studio;

internal sealed partial class StudioFlv
{
    private byte[]? _sps;
    private byte[]? _pps;
    private byte[]? _avc;
    private byte[]? _aac;

    public byte[]? VideoConfiguration => _avc;

    public byte[]? AudioConfiguration => _aac;

    public void SetAudioConfiguration(ReadOnlySpan<byte> asc)
    {
        if (asc.Length is < 2 or > 64) throw new InvalidDataException(
            "Invalid AAC configuration.");
        // Byte 1 stays zero from allocation, marking an AAC sequence header, while 0xaf in byte 0
        // marks AAC audio.
        _aac = new byte[asc.Length + 2];
        _aac[0] = 0xaf;
        asc.CopyTo(_aac.AsSpan(2));
    }

    public void SetVideoConfiguration(ReadOnlySpan<byte> data)
    {
        // A leading 1 with more than seven bytes is taken as an AVC decoder configuration record
        // and wrapped as is; the zeroed bytes 1 to 4 give packet type 0 and zero composition time.
        if (data.Length > 7 && data[0] == 1)
        {
            _avc = new byte[data.Length + 5];
            _avc[0] = 0x17;
            data.CopyTo(_avc.AsSpan(5));
        }
        else RememberParameters(SplitNalUnits(data));
    }

    public byte[] Video(ReadOnlySpan<byte> accessUnit, bool keyFrame)
    {
        var nals = SplitNalUnits(accessUnit);
        RememberParameters(nals);
        using var stream = new MemoryStream(accessUnit.Length + 32);
        // 0x17 or 0x27 marks an AVC key or inter frame; the 1 and three zero bytes give a NAL-unit
        // packet with zero composition time.
        stream.WriteByte((byte)(keyFrame ? 0x17 : 0x27));
        stream.WriteByte(1);
        stream.Write(new byte[3]);
        Span<byte> length = stackalloc byte[4];
        foreach (var nal in nals)
        {
            if (nal.Length == 0) continue;
            int type = nal[0] & 0x1f;
            // Types 7, 8 and 9 are SPS, PPS and access unit delimiters.
            if (type is 7 or 8 or 9) continue;
            BinaryPrimitives.WriteInt32BigEndian(length, nal.Length);
            stream.Write(length);
            stream.Write(nal);
        }
        return stream.ToArray();
    }

    public static byte[] Audio(ReadOnlySpan<byte> aac)
    {
        if (aac.Length == 0 || aac.Length > 1_048_576) throw new
            InvalidDataException("Invalid AAC packet.");
        var flv = new byte[aac.Length + 2];
        flv[0] = 0xaf;
        flv[1] = 1;
        aac.CopyTo(flv.AsSpan(2));
        return flv;
    }

    internal static List<byte[]> SplitNalUnits(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length == 0 || bytes.Length > 16_777_216) throw new
            InvalidDataException("Invalid AVC packet.");
        var nals = new List<byte[]>();
        int probe = 0;
        // First tests whether the whole buffer splits exactly into length-prefixed units. This
        // layout wins even when the data also reads as Annex B, so 00 00 00 01 followed by one
        // byte becomes one 1-byte unit.
        while (probe + 4 <= bytes.Length)
        {
            int length = BinaryPrimitives.ReadInt32BigEndian(
                bytes.Slice(probe, bytes.Length - probe));
            probe += 4;
            if (length < 1 || length > bytes.Length - probe)
            {
                probe = -1;
                break;
            }
            probe += length;
        }
        if (probe == bytes.Length)
        {
            for (int offset = 0; offset < bytes.Length;)
            {
                int length = BinaryPrimitives.ReadInt32BigEndian(
                    bytes.Slice(offset, bytes.Length - offset));
                offset += 4;
                nals.Add(bytes.Slice(offset, length).ToArray());
                offset += length;
            }
            return nals;
        }
        int first = StartCode(bytes, 0, out int prefix);
        // Annex B is assumed only when a start code begins within the first four bytes; any bytes
        // before it are skipped.
        if (first is >= 0 and <= 3)
        {
            while (first >= 0)
            {
                int start = first + prefix;
                int next = StartCode(bytes, start, out int nextPrefix);
                int end = next < 0 ? bytes.Length : next;
                while (end > start && bytes[end - 1] == 0) end--;
                if (end > start) nals.Add(bytes.Slice(start, end - start).ToArray());
                first = next;
                prefix = nextPrefix;
            }
        }
        else
        {
            // The exact pass above failed, so this walk ends in one of the two exceptions, naming
            // either a bad length field or a short tail.
            int offset = 0;
            for (; offset + 4 <= bytes.Length;)
            {
                int length = BinaryPrimitives.ReadInt32BigEndian(
                    bytes.Slice(offset, bytes.Length - offset));
                offset += 4;
                if (length < 1 || length > bytes.Length - offset) throw new
                    InvalidDataException("Invalid AVC NAL length.");
                nals.Add(bytes.Slice(offset, length).ToArray());
                offset += length;
            }
            if (offset != bytes.Length) throw new InvalidDataException(
                "Incomplete AVC packet.");
        }
        return nals;
    }

    /// <summary>
    /// Returns the index of the first 00 of a 00 00 01 or 00 00 00 01 code and sets the code's
    /// length, or returns -1 with prefix 0.
    /// </summary>
    private static int StartCode(ReadOnlySpan<byte> bytes, int from,
        out int prefix)
    {
        for (int i = from; i + 2 < bytes.Length; i++)
        {
            if (bytes[i] != 0 || bytes[i + 1] != 0) continue;
            if (bytes[i + 2] == 1)
            {
                prefix = 3;
                return i;
            }
            if (i + 3 < bytes.Length && bytes[i + 2] == 0 && bytes[i + 3] == 1)
            {
                prefix = 4;
                return i;
            }
        }
        prefix = 0;
        return -1;
    }
}

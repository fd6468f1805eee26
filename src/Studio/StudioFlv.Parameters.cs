using System.Buffers.Binary;

namespace SelvoNor.Studio;

internal sealed partial class StudioFlv
{
    /// <summary>
    /// Keeps the latest SPS (type 7) and PPS (type 8) seen in the stream and, once both are known,
    /// rebuilds the video sequence header: 0x17, packet type 0, three-byte composition time, then
    /// the AVC decoder configuration record with four-byte NAL lengths.
    /// </summary>
    private void RememberParameters(List<byte[]> nals)
    {
        bool changed = false;
        foreach (var nal in nals)
        {
            if (nal.Length == 0) continue;
            int type = nal[0] & 0x1f;
            if (type == 7 && nal.Length >= 4 && (_sps is null || !_sps.AsSpan().SequenceEqual(nal)))
            {
                _sps = nal;
                changed = true;
            }
            else if (type == 8 && (_pps is null || !_pps.AsSpan().SequenceEqual(nal)))
            {
                _pps = nal;
                changed = true;
            }
        }
        if (!changed || _sps is null || _pps is null) return;
        var avc = new byte[5 + 11 + _sps.Length + _pps.Length];
        avc[0] = 0x17;
        var record = avc.AsSpan(5);
        record[0] = 1;
        record[1] = _sps[1];
        record[2] = _sps[2];
        record[3] = _sps[3];
        record[4] = 0xff;
        record[5] = 0xe1;
        BinaryPrimitives.WriteUInt16BigEndian(record[6..], (ushort)_sps.Length);
        _sps.CopyTo(record[8..]);
        int offset = 8 + _sps.Length;
        record[offset] = 1;
        BinaryPrimitives.WriteUInt16BigEndian(record[(offset + 1)..], (ushort)_pps.Length);
        _pps.CopyTo(record[(offset + 3)..]);
        _avc = avc;
    }
}

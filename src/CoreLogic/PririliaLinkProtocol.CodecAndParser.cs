/*
 * Turns packets into bytes and back for a framed link protocol, and builds or checks the JSON
 * hello and audio-setup payloads those packets carry. Encode writes a fixed 24-byte big-endian
 * header followed by the payload. PririliaLinkPacketParser does the reverse on a byte stream that
 * can arrive in pieces: Append buffers the bytes, takes out every whole packet and keeps any
 * partial tail for the next call. The encoder and the parser must use the same protocol version,
 * because the magic bytes, the version byte and the sequence checks all depend on it.
 */
using System.Buffers.Binary;
using System.Linq;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public static class PririliaLinkProtocol
{
    public const string ReceiverLimitError = "receiver_limit_reached";
    public const string LegacyReceiverLimitError = "Receiver limit reached";
    public const int HeaderLength = 24;
    public const int DefaultPort = 39871;
    public const int MaxPayloadLength = 16 * 1024 * 1024;
    private static ReadOnlySpan<byte> LegacyMagic => "JDL1"u8;
    private static ReadOnlySpan<byte> SecureMagic => "JDL2"u8;

    /// <summary>
    /// Null or blank input gives false; otherwise the trimmed text must equal the current token
    /// exactly, or the legacy sentence ignoring case and any trailing periods, so " receiver limit
    /// reached. " matches.
    /// </summary>
    public static bool IsReceiverLimitError(string? detail)
    {
        var value = detail?.Trim();
        return string.Equals(value, ReceiverLimitError, StringComparison.Ordinal)
            || string.Equals(value?.TrimEnd('.'), LegacyReceiverLimitError, StringComparison.OrdinalIgnoreCase);
    }

    public static byte[] Encode(
        PririliaLinkPacketKind kind,
        PririliaLinkPacketFlags flags,
        long presentationTimestampUs,
        uint sequence,
        ReadOnlySpan<byte> payload,
        PririliaLinkProtocolVersion protocolVersion = PririliaLinkProtocolVersion.LegacyV1)
    {
        // The timestamp is written as an unsigned 64-bit value and the parser rejects anything
        // above long.MaxValue, so only non-negative values survive a round trip.
        if (presentationTimestampUs < 0) throw new ArgumentOutOfRangeException(nameof(presentationTimestampUs));
        if (payload.Length > MaxPayloadLength) throw new ArgumentOutOfRangeException(nameof(payload));
        if (protocolVersion == PririliaLinkProtocolVersion.SecureV2 && sequence == 0) throw new ArgumentOutOfRangeException(nameof(sequence), "Protocol 2 sequence numbers start at one.");
        if (protocolVersion is not (PririliaLinkProtocolVersion.LegacyV1 or PririliaLinkProtocolVersion.SecureV2)) throw new ArgumentOutOfRangeException(nameof(protocolVersion));
        // Header layout: bytes 0–3 magic, 4 version, 5 kind, 6–7 flags, 8–15 timestamp, 16–19
        // payload length, 20–23 sequence; a 100-byte payload gives a 124-byte packet.
        var packet = new byte[HeaderLength + payload.Length];
        (protocolVersion == PririliaLinkProtocolVersion.SecureV2 ? SecureMagic : LegacyMagic).CopyTo(packet);
        packet[4] = (byte)protocolVersion;
        packet[5] = (byte)kind;
        BinaryPrimitives.WriteUInt16BigEndian(packet.AsSpan(6, 2), (ushort)flags);
        BinaryPrimitives.WriteUInt64BigEndian(packet.AsSpan(8, 8), (ulong)presentationTimestampUs);
        BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(16, 4), (uint)payload.Length);
        BinaryPrimitives.WriteUInt32BigEndian(packet.AsSpan(20, 4), sequence);
        payload.CopyTo(packet.AsSpan(HeaderLength));
        return packet;
    }

    /// <summary>
    /// The hello always goes out with the default legacy version, timestamp 0 and sequence 0.
    /// </summary>
    public static byte[] CreateClientHello(string pairingCode, string platform = "Windows")
    {
        if (pairingCode.Length != 6 || pairingCode.Any(static ch => !char.IsAsciiDigit(ch))) throw new ArgumentException("Pairing code must contain exactly six digits.", nameof(pairingCode));
        var payload = JsonSerializer.SerializeToUtf8Bytes(new { role = "receiver", pairingCode, clientName = "ElreRio", platform });
        return Encode(PririliaLinkPacketKind.ClientHello, PririliaLinkPacketFlags.None, 0, 0, payload);
    }

    /// <summary>
    /// GetProperty throws if deviceName, width, height, fps or codec is missing, while platform,
    /// rotation, audioAvailable and heartbeatInterval fall back to defaults; the result is then
    /// rejected unless its dimensions and fps are positive and its codec is h264 in any letter
    /// case.
    /// </summary>
    public static PririliaLinkServerHello ParseServerHello(ReadOnlySpan<byte> payload)
    {
        using var document = JsonDocument.Parse(payload.ToArray());
        var root = document.RootElement;
        var hello = new PririliaLinkServerHello(
            root.GetProperty("deviceName").GetString() ?? "Android",
            NormalizePlatform(root.TryGetProperty("platform", out var platformElement) ? platformElement.GetString() : null),
            root.GetProperty("width").GetInt32(), root.GetProperty("height").GetInt32(),
            root.GetProperty("fps").GetDouble(), root.GetProperty("codec").GetString() ?? "",
            root.TryGetProperty("rotation", out var rotation) ? rotation.GetInt32() : 0,
            root.TryGetProperty("audioAvailable", out var audio) && audio.GetBoolean(),
            ParseHeartbeatInterval(root));
        if (hello.Width <= 0 || hello.Height <= 0 || hello.Fps <= 0 || !string.Equals(hello.Codec, "h264", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Pririlia Link server hello contains an unsupported video format.");
        return hello;
    }

    /// <summary>
    /// Returns null when the field is absent, not a number, not a 32-bit integer (2.5 fails
    /// TryGetInt32), or outside 1–5.
    /// </summary>
    private static int? ParseHeartbeatInterval(JsonElement root)
    {
        if (!root.TryGetProperty("heartbeatInterval", out var interval) ||
            interval.ValueKind != JsonValueKind.Number ||
            !interval.TryGetInt32(out var value) ||
            value is < 1 or > 5)
        {
            return null;
        }
        return value;
    }

    /// <summary>
    /// Null, unrecognised or blank values all fall to the discard arm, so "iPad " becomes "ipados"
    /// and null becomes "unknown".
    /// </summary>
    public static string NormalizePlatform(string? value) => value?.Trim().ToLowerInvariant() switch
    {
        "android" => "android",
        "ios" => "ios",
        "ipados" or "ipad" => "ipados",
        "mac" or "macos" => "macos",
        "windows" => "windows",
        _ => "unknown"
    };

    /// <summary>
    /// Accepts only 16-bit mono or stereo pcm_s16le at 8000–192000 Hz; a missing property throws
    /// from GetProperty before validation runs.
    /// </summary>
    public static PririliaLinkAudioConfiguration ParseAudioConfiguration(ReadOnlySpan<byte> payload)
    {
        using var document = JsonDocument.Parse(payload.ToArray());
        var root = document.RootElement;
        var configuration = new PririliaLinkAudioConfiguration(
            root.GetProperty("sampleRate").GetInt32(),
            root.GetProperty("bitsPerSample").GetInt32(),
            root.GetProperty("channels").GetInt32(),
            root.GetProperty("codec").GetString() ?? "");
        if (configuration.SampleRate is < 8000 or > 192000 ||
            configuration.BitsPerSample != 16 ||
            configuration.Channels is < 1 or > 2 ||
            !string.Equals(configuration.Codec, "pcm_s16le", StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Pririlia Link audio configuration is unsupported.");
        return configuration;
    }
}

/// <summary>
/// Keep one instance per connection, because the unread tail bytes and the last accepted sequence
/// carry over between Append calls.
/// </summary>
public sealed class PririliaLinkPacketParser
{
    /// <summary>
    /// Starts at 8192 bytes and only grows; _count marks how much of it holds unparsed data.
    /// </summary>
    private byte[] _buffer = new byte[8192];
    private int _count;
    private readonly PririliaLinkProtocolVersion _expectedVersion;
    /// <summary>
    /// Stays null until the first version-2 packet is accepted, and in legacy mode it is never set.
    /// </summary>
    private uint? _lastAcceptedSequence;

    public PririliaLinkPacketParser(PririliaLinkProtocolVersion expectedVersion = PririliaLinkProtocolVersion.LegacyV1)
    {
        if (expectedVersion is not (PririliaLinkProtocolVersion.LegacyV1 or PririliaLinkProtocolVersion.SecureV2)) throw new ArgumentOutOfRangeException(nameof(expectedVersion));
        _expectedVersion = expectedVersion;
    }

    public IReadOnlyList<PririliaLinkPacket> Append(ReadOnlySpan<byte> data)
    {
        EnsureCapacity(_count + data.Length);
        data.CopyTo(_buffer.AsSpan(_count));
        _count += data.Length;
        var packets = new List<PririliaLinkPacket>();
        var offset = 0;
        // Each pass needs a full header before the payload length can be read; any packet that is
        // still incomplete ends the loop.
        while (_count - offset >= PririliaLinkProtocol.HeaderLength)
        {
            var header = _buffer.AsSpan(offset, PririliaLinkProtocol.HeaderLength);
            var magic = _expectedVersion == PririliaLinkProtocolVersion.SecureV2 ? "JDL2"u8 : "JDL1"u8;
            if (!header[..4].SequenceEqual(magic)) throw new InvalidDataException("Invalid Pririlia Link packet magic.");
            if (header[4] != (byte)_expectedVersion) throw new InvalidDataException($"Unsupported Pririlia Link protocol version {header[4]}.");
            var payloadLength = BinaryPrimitives.ReadUInt32BigEndian(header[16..20]);
            // Checking the length before waiting for the payload stops a bad header from making
            // the buffer grow towards 4 GiB.
            if (payloadLength > PririliaLinkProtocol.MaxPayloadLength) throw new InvalidDataException("Pririlia Link payload exceeds the safety limit.");
            var packetLength = checked(PririliaLinkProtocol.HeaderLength + (int)payloadLength);
            // A partial packet stays in the buffer and is parsed again once more bytes arrive.
            if (_count - offset < packetLength) break;
            var timestamp = BinaryPrimitives.ReadUInt64BigEndian(header[8..16]);
            if (timestamp > long.MaxValue) throw new InvalidDataException("Pririlia Link timestamp exceeds Int64 range.");
            var sequence = BinaryPrimitives.ReadUInt32BigEndian(header[20..24]);
            // The sequence is checked before the packet is added, and _lastAcceptedSequence moves
            // forward only afterwards, so a rejected packet never becomes the new reference.
            if (_expectedVersion == PririliaLinkProtocolVersion.SecureV2 && !PririliaLinkSecurityV2.TryAcceptSequence(_lastAcceptedSequence, sequence))
                throw new InvalidDataException("Pririlia Link Protocol 2 sequence is zero, duplicated, regressed, or wrapped.");
            packets.Add(new PririliaLinkPacket(
                (PririliaLinkPacketKind)header[5],
                (PririliaLinkPacketFlags)BinaryPrimitives.ReadUInt16BigEndian(header[6..8]),
                (long)timestamp,
                sequence,
                _buffer.AsSpan(offset + PririliaLinkProtocol.HeaderLength, (int)payloadLength).ToArray()));
            if (_expectedVersion == PririliaLinkProtocolVersion.SecureV2)
                _lastAcceptedSequence = sequence;
            offset += packetLength;
        }
        if (offset > 0)
        {
            // Moves the unconsumed tail to the front; for example, 130 buffered bytes with 124
            // consumed leaves 6 bytes at index 0.
            _buffer.AsSpan(offset, _count - offset).CopyTo(_buffer);
            _count -= offset;
        }
        return packets;
    }

    /// <summary>
    /// Doubles until the request fits, so 8192 with 20000 required grows to 16384 and then 32768;
    /// checked throws on overflow rather than wrapping.
    /// </summary>
    private void EnsureCapacity(int required)
    {
        if (required <= _buffer.Length) return;
        var size = _buffer.Length;
        while (size < required) size = checked(size * 2);
        Array.Resize(ref _buffer, size);
    }
}

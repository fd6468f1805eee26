/*
 * Immutable records that carry a link packet, the server's hello description and an audio format
 * between callers.
 */
using System;
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Record equality compares Payload by array reference, not by its bytes.
    /// </summary>
    public sealed record PririliaLinkPacket(
        PririliaLinkPacketKind Kind,
        PririliaLinkPacketFlags Flags,
        long PresentationTimestampUs,
        uint Sequence,
        byte[] Payload);

    public sealed record PririliaLinkServerHello(
        string DeviceName,
        string Platform,
        int Width,
        int Height,
        double Fps,
        string Codec,
        int Rotation,
        bool AudioAvailable,
        int? HeartbeatIntervalSeconds,
        bool SupportsReceiverStatus = false);

    public sealed record PririliaLinkAudioConfiguration(int SampleRate, int BitsPerSample, int Channels, string Codec);
}

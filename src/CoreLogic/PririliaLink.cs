/*
 * Vocabulary for PririliaLink packets, plus the connection stages and transport labels that
 * network diagnosis reports.
 */
using System;
using System.Buffers.Binary;
using System.Net.Mime;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;
using Windows.Storage;
using Windows.Storage.AccessCache;
using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Stored as a single byte, with numbering from 1, so a zero byte matches no packet kind.
/// </summary>
public enum PririliaLinkPacketKind : byte
{
    ClientHello = 1,
    ServerHello = 2,
    VideoConfiguration = 3,
    VideoFrame = 4,
    Ping = 5,
    Pong = 6,
    Error = 7,
    AudioConfiguration = 8,
    AudioFrame = 9,
    ReceiverStatus = 10
}

/// <summary>
/// A ushort bitmask whose flags combine; a key frame that also ends the stream is
/// KeyFrame|EndOfStream = 1|4 = 5.
/// </summary>
[Flags]
public enum PririliaLinkPacketFlags : ushort
{
    None = 0,
    KeyFrame = 1 << 0,
    ConfigurationChanged = 1 << 1,
    EndOfStream = 1 << 2
}

public enum PririliaLinkConnectionStage
{
    Preflight,
    ConnectTimeout,
    ConnectRefused,
    Connected
}

public enum PririliaLinkDiagnosisTransport
{
    Wifi,
    Ethernet,
    Hotspot,
    Cellular,
    Other
}

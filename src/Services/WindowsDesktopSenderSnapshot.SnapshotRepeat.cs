/*
 * Holds one immutable status reading from the desktop sender, with value equality from being a
 * record.
 */
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>
/// Omitted trailing arguments default to no error, no invitation, the legacy protocol version and a
/// false encryption flag.
/// </summary>
internal sealed record WindowsDesktopSenderSnapshot(
    WindowsDesktopSenderState State,
    string PairingCode,
    string Address,
    int ReceiverCount,
    int Width,
    int Height,
    string? Error = null,
    string? SecureInvitation = null,
    PririliaLinkProtocolVersion ProtocolVersion = PririliaLinkProtocolVersion.LegacyV1,
    bool TransportEncrypted = false);

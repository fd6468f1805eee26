/*
 * Bundles a desktop sender's state, pairing details, counts, size and link settings into one
 * immutable record compared by value.
 */
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>
/// Omitted trailing arguments mean no error or invitation, the legacy protocol, no transport
/// encryption and zero displayed receivers.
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
    bool TransportEncrypted = false,
    int DisplayedReceiverCount = 0);

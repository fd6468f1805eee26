using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>
/// Outcome of a Quick Pair handshake with a mobile device.
/// </summary>
internal sealed record PririliaLinkQuickPairResult(
    string Host,
    int MediaPort,
    string PairingCode,
    string DeviceId,
    string DeviceName,
    string Platform,
    PririliaLinkSecureInvitation? SecureInvitation = null,
    PririliaLinkQuickPairResolvedIdentity? SecureIdentity = null);

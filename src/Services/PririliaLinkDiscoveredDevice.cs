/*
 * Immutable record describing one discovered peer: identity, network endpoint, supported protocol
 * range and TLS requirements.
 */
namespace SelvoNor.Services;

public sealed record PririliaLinkDiscoveredDevice(
    string Id,
    string Name,
    string Platform,
    string Host,
    int Port,
    DateTime LastSeenUtc,
    int ProtocolMin = 1,
    int ProtocolMax = 1,
    bool TlsRequired = false,
    string? AdvertisedSpkiSha256 = null);

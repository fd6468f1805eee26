namespace SelvoNor.Services;

/// <summary>
/// Presentation-state policy for a discovered PririliaLink receiver. Legacy pairing may be
/// considered only for a peer that supports the legacy protocol and does not require TLS.
/// </summary>
internal static class PririliaLinkDiscoveryPresentationPolicy
{
    /// <summary>
    /// The peer's range must include version 1, e.g. Min 1 and Max 3 passes, Min 2 fails;
    /// TLS-required peers are always excluded.
    /// </summary>
    internal static bool MayStartLegacyPairing(PririliaLinkDiscoveredDevice device) =>
        device.ProtocolMin <= 1 &&
        device.ProtocolMax >= 1 &&
        !device.TlsRequired;
}

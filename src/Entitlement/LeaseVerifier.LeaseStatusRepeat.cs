/*
 * Enumerates lease verification outcomes and declares a verifier that checks a byte signature
 * against a kid and exposes its PinnedKids.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelvoNor.Entitlement;

public enum LeaseStatus
{
    Verified,
    RefreshNeeded,
    Expired,
    RollbackDetected,
    InvalidSnapshot
}

public interface ILeaseVerifier
{
    string[] PinnedKids { get; }

    bool VerifyBytes(byte[] data, byte[] signature, string kid);
}

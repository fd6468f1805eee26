/*
 * Defines the encrypted offline lease record and a cache contract for loading, saving and clearing
 * it.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelvoNor.Entitlement;

/// <summary>
/// Beside the latest response JSON, ETag and verification times, the record keeps the highest
/// monotonic elapsed milliseconds, lease sequence and lease hash seen as separate fields from the
/// current values.
/// </summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1815:Override equals and operator equals on value types", Justification = "Encrypted lease records are read-only and no equality contract is required.")]
public readonly record struct CachedOfflineLease(
    string AccountId,
    string ResponseJson,
    string Etag,
    DateTimeOffset VerifiedAt,
    long MonotonicElapsedMilliseconds,
    long HighestMonotonicElapsedMilliseconds,
    long HighestLeaseSequence,
    string HighestLeaseHash,
    DateTimeOffset ReceivedAt,
    string AnchorBoundResponseHash);

public interface IOfflineLeaseCache
{
    CachedOfflineLease Load();
    void Save(CachedOfflineLease lease);
    void Clear();
}

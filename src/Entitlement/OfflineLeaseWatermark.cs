/*
 * A Watermark carries the stored account, revision and issue time. Unreadable marks a file that
 * failed to load or validate, and AccountLeases keeps per-account revisions.
 */
namespace SelvoNor.Entitlement;

public sealed record Watermark(
    string AccountId,
    int Revision,
    string IssuedAt,
    string? MaxObservedUtc = null,
    string[]? V2Accounts = null,
    bool Unreadable = false,
    bool RequireV2 = false,
    IReadOnlyDictionary<string, AccountLeaseWatermark>? AccountLeases = null);

/// <summary>계정별 워터마크.</summary>
public sealed record AccountLeaseWatermark(int Revision, string IssuedAt);

/*
 * Validates a signed lease and advances an anti-rollback watermark held in an IWatermarkStore.
 * Validate checks in a fixed order: parse, kid, signature, region and account, timestamps,
 * rollback against the stored watermark, then expiry. Only after all of these pass does it write a
 * new watermark. For schema 2 or 3 leases it reads the watermark back, and PreservesV2Floor
 * confirms that nothing fell below what was written. TryParseTimestamp is the single timestamp
 * parser shared by both checks.
 */
using System.Globalization;
using System.Text.Json;

namespace SelvoNor.Entitlement;

public sealed record LeaseValidationResult(LeaseStatus Status, string Detail, SignedLease? Lease = null, int Revision = 0)
{
    /// <summary>
    /// A lease past expires_at but before lease_until still grants.
    /// </summary>
    public bool Granted => Status is LeaseStatus.Verified or LeaseStatus.RefreshNeeded;
    public static LeaseValidationResult Invalid(string detail) => new(LeaseStatus.InvalidSnapshot, detail);
    public static LeaseValidationResult Rollback(string detail) => new(LeaseStatus.RollbackDetected, detail);
}

public static class LeaseValidator
{
    /// <summary>
    /// Checks a signed lease for one account and region: it must parse, carry the given kid, verify
    /// against the pinned keys, name the expected region and account, and not fall behind the stored
    /// watermark (revision, issue time, highest observed clock). Past lease_until it is Expired; past
    /// expires_at it still grants but asks for a refresh. An accepted lease moves the watermark
    /// forward; a schema 2/3 lease whose floor could not be stored is refused.
    /// </summary>
    public static LeaseValidationResult Validate(
        string leaseJson, string signature, string kid, DateTimeOffset now,
        IWatermarkStore watermarkStore, ILeaseVerifier verifier, string expectedRegion,
        string expectedAccountId)
    {
        SignedLease? lease;
        try { lease = JsonSerializer.Deserialize<SignedLease>(leaseJson); }
        catch (JsonException) { return LeaseValidationResult.Invalid("bad lease json"); }
        // The JSON literal null deserializes without an exception, so it is rejected separately.
        if (lease is null) return LeaseValidationResult.Invalid("bad lease json");
        if (!string.Equals(lease.Kid, kid, StringComparison.Ordinal))
            return LeaseValidationResult.Invalid("kid mismatch");
        var verified = SignedLeaseVerifier.VerifySignedLease(lease, signature ?? "", verifier);
        if (!verified.Ok) return LeaseValidationResult.Invalid(verified.Detail ?? verified.Reason);
        if (!string.Equals(lease.Region, expectedRegion, StringComparison.Ordinal))
            return LeaseValidationResult.Invalid("region mismatch");
        if (!CanonicalAccountId.IsValid(lease.AccountId)
            || !string.Equals(lease.AccountId, expectedAccountId, StringComparison.Ordinal))
            return LeaseValidationResult.Invalid("account mismatch");
        if (lease.Revision < 0
            || !TryParseTimestamp(lease.IssuedAt, out var issuedAt)
            || !TryParseTimestamp(lease.ExpiresAt, out var expiresAt)
            || !TryParseTimestamp(lease.LeaseUntil, out var leaseUntil))
            return LeaseValidationResult.Invalid("bad lease timestamps");

        var previous = watermarkStore.Read();
        // An unreadable watermark is treated as absent, which skips the rollback checks. The next
        // write then starts fresh, and RequireV2 becomes false because there is no previous
        // record.
        if (previous is { Unreadable: true }) previous = null;
        if (previous is not null)
        {
            // For example, with a max observed time of 12:00, a clock reading of 11:56 passes
            // (11:56 plus 5 minutes is 12:01), while 11:54 gives 11:59, which is before 12:00 and
            // counts as a rollback.
            if (TryParseTimestamp(previous.MaxObservedUtc ?? string.Empty, out var maxObserved)
                && now + ClockRollbackTolerance < maxObserved)
                return LeaseValidationResult.Rollback("clock rollback");
            // The per-account entry takes priority. Only when there is none does the top-level
            // record serve as the floor, and only if it names the same account.
            var floor = previous.AccountLeases?.GetValueOrDefault(lease.AccountId)
                ?? (string.Equals(previous.AccountId, lease.AccountId, StringComparison.Ordinal)
                    ? new AccountLeaseWatermark(previous.Revision, previous.IssuedAt)
                    : null);
            // With a floor of revision 4 issued at 10:00, a revision 4 lease issued at 09:59 is
            // refused, while any revision 5 lease passes. If the floor's issue time fails to
            // parse, an equal revision passes.
            if (floor is not null
                && (lease.Revision < floor.Revision
                    || (lease.Revision == floor.Revision
                        && TryParseTimestamp(floor.IssuedAt, out var floorIssuedAt)
                        && issuedAt < floorIssuedAt)))
                return LeaseValidationResult.Rollback("lease revision rollback");
        }

        // An expired lease returns before any write, so it never advances the watermark.
        if (now >= leaseUntil)
            return new LeaseValidationResult(LeaseStatus.Expired, "lease_until passed", lease, lease.Revision);

        var v2 = lease.SchemaVersion is 2 or 3;
        // The stored maximum is kept whenever it is later than now, so the observed clock never
        // moves backwards.
        var observed = previous is not null
            && TryParseTimestamp(previous.MaxObservedUtc ?? string.Empty, out var earlier) && earlier > now
            ? earlier : now;
        // The other accounts' floors are carried over, and this account's floor is replaced by the
        // lease, which the rollback check has already shown is not behind it.
        var accountLeases = new Dictionary<string, AccountLeaseWatermark>(
            previous?.AccountLeases ?? new Dictionary<string, AccountLeaseWatermark>(), StringComparer.Ordinal)
        {
            [lease.AccountId] = new AccountLeaseWatermark(lease.Revision, lease.IssuedAt)
        };
        // The result is a union with no duplicates, with the previous accounts first.
        var v2Accounts = (previous?.V2Accounts ?? Array.Empty<string>())
            .Concat(v2 ? new[] { lease.AccountId } : Array.Empty<string>())
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        var next = new Watermark(
            lease.AccountId,
            lease.Revision,
            lease.IssuedAt,
            observed.UtcDateTime.ToString("O", CultureInfo.InvariantCulture),
            v2Accounts,
            RequireV2: previous?.RequireV2 == true,
            AccountLeases: accountLeases);
        watermarkStore.Write(next);
        // Only schema 2 or 3 leases require a confirmed write, so other leases are still accepted
        // when Write failed silently.
        if (v2 && !PreservesV2Floor(next, watermarkStore.Read()))
            return LeaseValidationResult.Invalid("watermark not persisted");

        return new LeaseValidationResult(
            now >= expiresAt ? LeaseStatus.RefreshNeeded : LeaseStatus.Verified,
            "ok",
            lease,
            lease.Revision);
    }

    private static bool PreservesV2Floor(Watermark expected, Watermark? actual)
    {
        // The read-back must be readable and keep RequireV2 if it was set. It must list every
        // schema 2 account written and have a max observed time no earlier than the one written.
        if (actual is null || actual.Unreadable || (expected.RequireV2 && !actual.RequireV2) || (expected.V2Accounts ?? Array.Empty<string>()).Any(account => actual.V2Accounts?.Contains(account, StringComparer.Ordinal) != true) || !TryParseTimestamp(expected.MaxObservedUtc ?? string.Empty, out var expectedObserved) || !TryParseTimestamp(actual.MaxObservedUtc ?? string.Empty, out var actualObserved) || actualObserved < expectedObserved) return false;
        // Each written account floor must be present and not behind the one written. Extra entries
        // or higher values, such as those left by another writer, are accepted.
        foreach (var expectedLease in expected.AccountLeases ?? new Dictionary<string, AccountLeaseWatermark>())
            if (actual.AccountLeases?.TryGetValue(expectedLease.Key, out var actualLease) != true || actualLease is null || actualLease.Revision < expectedLease.Value.Revision || (actualLease.Revision == expectedLease.Value.Revision && (!TryParseTimestamp(actualLease.IssuedAt, out var actualIssued) || !TryParseTimestamp(expectedLease.Value.IssuedAt, out var expectedIssued) || actualIssued < expectedIssued))) return false;
        return true;
    }

    /// <summary>
    /// Timestamps without an offset are taken as UTC, and all results are normalised to UTC before
    /// being compared.
    /// </summary>
    private static bool TryParseTimestamp(string value, out DateTimeOffset timestamp) => DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out timestamp);
    private static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromMinutes(5);
}

using System.Globalization;
using System.Text.Json;
using ElreRio.License;

namespace SelvoNor.Entitlement;

public sealed record LeaseValidationResult(LeaseStatus Status, string Detail, SignedLease? Lease = null, int Revision = 0)
{
    public bool Granted => Status is LeaseStatus.Valid or LeaseStatus.EvidenceRequired;
    public static LeaseValidationResult Invalid(string detail) => new(LeaseStatus.InvalidSnapshot, detail);
    public static LeaseValidationResult Rollback(string detail) => new(LeaseStatus.RollbackDetected, detail);
}

public static class LeaseValidator
{
    /// <summary>
    /// Returns true only when the actual watermark keeps every floor of the expected one: the v2
    /// requirement, each v2 account, the highest observed time, and each account lease.
    /// </summary>
    private static bool PreservesV2Floor(Watermark expected, Watermark? actual)
    {
        // A missing or unparsable observed time on either side counts as not preserved.
        if (actual is null || actual.Unreadable || (expected.RequireV2 && !actual.RequireV2) || (expected.V2Accounts ?? Array.Empty<string>()).Any(account => actual.V2Accounts?.Contains(account, StringComparer.Ordinal) != true) || !TryParseTimestamp(expected.MaxObservedUtc ?? string.Empty, out var expectedObserved) || !TryParseTimestamp(actual.MaxObservedUtc ?? string.Empty, out var actualObserved) || actualObserved < expectedObserved) return false;
        foreach (var expectedLease in expected.AccountLeases ?? new Dictionary<string, AccountLeaseWatermark>())
            if (actual.AccountLeases?.TryGetValue(expectedLease.Key, out var actualLease) != true || actualLease is null || actualLease.Revision < expectedLease.Value.Revision || (actualLease.Revision == expectedLease.Value.Revision && (!TryParseTimestamp(actualLease.IssuedAt, out var actualIssued) || !TryParseTimestamp(expectedLease.Value.IssuedAt, out var expectedIssued) || actualIssued < expectedIssued))) return false;
        return true;
    }

    /// <summary>
    /// Timestamps without an offset are read as UTC and all results are normalised to UTC, so
    /// comparisons do not depend on the local zone.
    /// </summary>
    private static bool TryParseTimestamp(string value, out DateTimeOffset timestamp) => DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out timestamp);
    private static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromMinutes(5);
}

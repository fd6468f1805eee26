/*
 * Pure, stateless rules for presenting and reconciling a Windows membership. They map a service
 * status and local grant flags to a display status, pick the date to show, and decide whether a
 * denied action should offer an upgrade or a refresh. They also compare summary revisions with a
 * verified snapshot, reject responses whose request identity no longer matches the session, and
 * classify, rank and time-box grant sources. Every method takes all of its inputs as arguments, so
 * the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

public static class WindowsMembershipPresentationPolicy
{
    /// <summary>
    /// The comparison relies on the tier enum's declared order. For example, with v2 and a current
    /// tier equal to the required Pro tier, the tier already suffices, so the result is a refresh
    /// rather than an upgrade.
    /// </summary>
    public static WindowsMembershipDeniedAction ResolveDeniedAction(bool usesV2, WindowsMembershipTier currentTier, WindowsMembershipTier requiredTier) =>
        !usesV2 || currentTier < requiredTier
            ? WindowsMembershipDeniedAction.Upgrade
            : WindowsMembershipDeniedAction.RefreshAuthorization;

    public static (DateTimeOffset? Timestamp, bool WillRenew) ResolveTiming(
        bool summaryBackedBySnapshot,
        bool? willRenew,
        string renewsAt,
        string validUntil,
        DateTimeOffset? commercialValidUntil)
    {
        // Snapshot dates win only when both the flag is set and the string parses. Unparsable or
        // missing dates fall through to the commercial date, which is always reported as not
        // renewing.
        if (summaryBackedBySnapshot)
        {
            if (willRenew == true && TryDate(renewsAt, out var renewal)) return (renewal, true);
            if (TryDate(validUntil, out var expiry)) return (expiry, false);
        }
        return (commercialValidUntil, false);
    }

    /// <summary>
    /// Strings without an offset are read as UTC, and the result is normalised to UTC. Null or
    /// empty input fails the parse.
    /// </summary>
    private static bool TryDate(string value, out DateTimeOffset date) =>
        DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out date);

    public static WindowsMembershipPresentationStatus Resolve(
        string? serviceStatus,
        bool? willRenew,
        bool locallyGranted,
        bool locallyInGrace)
    {
        var normalized = serviceStatus?.Trim().ToLowerInvariant();
        // Local grant state overrides an entitled-looking server status. For example, " Active "
        // normalises to "active", but with neither local flag set the result is Free.
        if (!locallyGranted && !locallyInGrace &&
            normalized is "active" or "trial" or "trialing" or "grace")
            return WindowsMembershipPresentationStatus.Free;

        // A null or unrecognised status defers to the local flags, and grace is checked before
        // granted.
        return normalized switch
        {
            "active" => WindowsMembershipPresentationStatus.Active,
            "trial" or "trialing" => WindowsMembershipPresentationStatus.Trial,
            "canceled" or "cancelled" => WindowsMembershipPresentationStatus.Cancelled,
            "past_due" => WindowsMembershipPresentationStatus.PastDue,
            "grace" => WindowsMembershipPresentationStatus.Grace,
            "refunded" => WindowsMembershipPresentationStatus.Refunded,
            "revoked" => WindowsMembershipPresentationStatus.Revoked,
            "expired" => WindowsMembershipPresentationStatus.Expired,
            "free" => WindowsMembershipPresentationStatus.Free,
            _ when locallyInGrace => WindowsMembershipPresentationStatus.Grace,
            _ when locallyGranted => WindowsMembershipPresentationStatus.Active,
            _ => WindowsMembershipPresentationStatus.Free,
        };
    }
}

public static class WindowsMembershipReconciliationPolicy
{
    /// <summary>
    /// A null or non-positive summary revision is never current, even against a verified snapshot.
    /// </summary>
    public static bool IsSummaryCurrent(int? summaryRevision, int snapshotRevision, bool snapshotVerified) =>
        snapshotVerified && summaryRevision is > 0 && summaryRevision.Value == snapshotRevision;

    /// <summary>
    /// Refresh is needed when the snapshot is unverified or older. For example, summary 5 against
    /// snapshot 4 gives true, while summary 3 against verified snapshot 5 gives false.
    /// </summary>
    public static bool ShouldRefreshEntitlements(int? summaryRevision, int snapshotRevision, bool snapshotVerified) =>
        summaryRevision is > 0 && (!snapshotVerified || summaryRevision.Value > snapshotRevision);

    /// <summary>
    /// Overlaps with IsSummaryCurrent on equal revisions, but also accepts a snapshot newer than
    /// the summary.
    /// </summary>
    public static bool IsSummaryBackedBySnapshot(int? summaryRevision, int snapshotRevision, bool snapshotVerified) =>
        snapshotVerified && summaryRevision is > 0 && summaryRevision.Value <= snapshotRevision;
}

public readonly record struct WindowsMembershipRequestIdentity(
    int Generation,
    string AccessToken,
    AccountRegion Region,
    string AccountId);

public static class WindowsMembershipRequestPolicy
{
    /// <summary>
    /// Every field must match, using ordinal string comparison. A blank current token makes every
    /// request stale, even one carrying the same blank token.
    /// </summary>
    public static bool IsCurrent(
        WindowsMembershipRequestIdentity request,
        int currentGeneration,
        string currentAccessToken,
        AccountRegion currentRegion,
        string currentAccountId) =>
        request.Generation == currentGeneration
        && !string.IsNullOrWhiteSpace(currentAccessToken)
        && string.Equals(request.AccessToken, currentAccessToken, StringComparison.Ordinal)
        && request.Region == currentRegion
        && string.Equals(request.AccountId, currentAccountId, StringComparison.Ordinal);
}

public sealed record WindowsHardwareClaimConsent(AccountLoginEpoch Login, AccountRegion Region)
{
    /// <summary>
    /// A null current epoch never matches, so the consent lapses once no login epoch is present.
    /// </summary>
    public bool IsCurrent(AccountLoginEpoch? current, AccountRegion region) =>
        current is not null && current == Login && region == Region;
}

/// <summary>Pure presentation facts between an owned grant and its source/cohort roll-up.</summary>
public sealed record WindowsMembershipSourceDetail(
    string GrantId,
    WindowsMembershipTier Tier,
    string Cohort,
    WindowsMembershipSourceKind Kind,
    DateTimeOffset? ValidFrom,
    DateTimeOffset? ValidUntil,
    WindowsMembershipSourceState State,
    string SourceId = "")
{
    public static bool IsTrialOnly(
        WindowsMembershipTier currentTier,
        IEnumerable<WindowsMembershipSourceDetail> sources)
    {
        // Only a trial-granted Pro counts as trial-only. A paid or independently
        // hardware-linked Pro remains commercial.
        if (currentTier != WindowsMembershipTier.Pro) return false;
        // An empty list or no active Pro source yields false, because at least one matching source
        // is required.
        var active = sources
            .Where(source => source.IsActive && source.Tier == currentTier)
            .ToArray();
        return active.Length > 0 && active.All(source => source.Kind == WindowsMembershipSourceKind.Trial);
    }
    public bool IsActive => State == WindowsMembershipSourceState.Active;
    public bool IsLegacyFullPro => Cohort == "legacy_full_pro";

    /// <summary>
    /// The highest tier wins, and ties go to the lowest Kind enum value. Returns null when there is
    /// no active non-Free source.
    /// </summary>
    public static WindowsMembershipSourceDetail? Primary(IEnumerable<WindowsMembershipSourceDetail> sources) =>
        sources.Where(source => source.IsActive && source.Tier != WindowsMembershipTier.Free)
            .OrderByDescending(source => source.Tier)
            .ThenBy(source => source.Kind)
            .FirstOrDefault();

    /// <summary>
    /// Source names match exactly and case-sensitively. The cohort is consulted only when the
    /// source is unrecognised.
    /// </summary>
    public static WindowsMembershipSourceKind Classify(string? source, string? cohort)
    {
        // Purchased/hardware/trial are mutually exclusive user-facing channels.
        return source switch
        {
            "hardware" or "hardware_bonus" or "device_bonus" => WindowsMembershipSourceKind.Hardware,
            "trial" or "trial_gift" or "registration_trial" => WindowsMembershipSourceKind.Trial,
            "purchase" or "storekit" or "woo_fixed_term" or "subscription" or "play_billing"
                or "woo_order" or "paid" or "paddle" => WindowsMembershipSourceKind.Paid,
            _ when cohort == "legacy_full_pro" => WindowsMembershipSourceKind.Original,
            _ => WindowsMembershipSourceKind.Other,
        };
    }

    public static WindowsMembershipSourceState At(DateTimeOffset from, DateTimeOffset? until, DateTimeOffset now)
    {
        // The start is inclusive and the end exclusive: when now equals until, the state is
        // Expired. A null until never expires.
        if (now < from) return WindowsMembershipSourceState.Scheduled;
        return until is { } end && now >= end ? WindowsMembershipSourceState.Expired : WindowsMembershipSourceState.Active;
    }
}

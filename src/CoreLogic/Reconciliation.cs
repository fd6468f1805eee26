/*
 * Data shapes for entitlement reconciliation: the trigger, entitlements as persisted, downgrade
 * events, per-record and per-capability states, and claim restrictions. All timestamps (At,
 * ValidUntil, GraceUntil, RevokeAt, Now) are held as strings, and none of these types parses or
 * checks them. ReconciliationInput bundles the persisted entitlements, the ids of events already
 * applied, the trigger and the current time.
 */
using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

public sealed class ReconciliationTrigger
{
    public ReconciliationTriggerType Type { get; init; }
    public string At { get; init; } = "";
    public string? LeaseId { get; init; }
    public string? DeviceKey { get; init; }
    public string? FromAccountId { get; init; }
    public string? ToAccountId { get; init; }
    /// <summary>
    /// Defaults to false, so the target identity counts as unverified unless set.
    /// </summary>
    public bool ToIdentityVerified { get; init; } = false;
}

/// <summary>
/// Only this type has settable properties, so its instances can be changed in place; the other
/// types here are init-only.
/// </summary>
public sealed class PersistedEntitlement
{
    public EntitlementAxis Axis { get; set; }
    public string CapabilityKey { get; set; } = "";
    public string SourceId { get; set; } = "";
    public EntitlementStatus Status { get; set; }
    public string? AccountId { get; set; }
    public string? ValidUntil { get; set; }
    public string? GraceUntil { get; set; }
    public string? LeaseId { get; set; }
    public string? DeviceKey { get; set; }
}

public sealed class DowngradeEvent
{
    public string EventId { get; init; } = "";
    /// <summary>
    /// Kind defaults to "entitlement_downgraded" unless an initializer sets it.
    /// </summary>
    public string Kind { get; init; } = "entitlement_downgraded";
    public EntitlementAxis Axis { get; init; }
    public string Trigger { get; init; } = "";
    public string CapabilityKey { get; init; } = "";
    public string SourceId { get; init; } = "";
    public EntitlementStatus FromStatus { get; init; }
    public EntitlementStatus ToStatus { get; init; }
    public DowngradeReason Reason { get; init; }
    public string At { get; init; } = "";
    public string? RevokeAt { get; init; }
    public string? AccountId { get; init; }
    public bool Claimable { get; init; }
    public string? HeldForAccountId { get; init; }
    public ClaimRecovery? Recovery { get; init; }
}

public sealed class EntitlementRecordState
{
    public EntitlementAxis Axis { get; init; }
    public string CapabilityKey { get; init; } = "";
    public string SourceId { get; init; } = "";
    public string? AccountId { get; init; }
    public EntitlementStatus Status { get; init; }
    public DowngradeReason? Reason { get; init; }
    public string? RevokeAt { get; init; }
    public bool Claimable { get; init; }
    public string? HeldForAccountId { get; init; }
    public ClaimRecovery? Recovery { get; init; }
}

public sealed class CapabilityReconciledState
{
    public string CapabilityKey { get; init; } = "";
    public EntitlementStatus Status { get; init; }
    /// <summary>
    /// Both lists default to empty arrays rather than null.
    /// </summary>
    public IReadOnlyList<DowngradeReason> Reasons { get; init; } = Array.Empty<DowngradeReason>();
    public IReadOnlyList<EntitlementRecordState> Records { get; init; } = Array.Empty<EntitlementRecordState>();
}

public sealed class ClaimRestriction
{
    public string CapabilityKey { get; init; } = "";
    public string HeldForAccountId { get; init; } = "";
    /// <summary>
    /// Recovery is required here, while events and record states allow it to be null.
    /// </summary>
    public ClaimRecovery Recovery { get; init; }
}

public sealed class ReconciliationInput
{
    public IReadOnlyList<PersistedEntitlement> Entitlements { get; init; } = Array.Empty<PersistedEntitlement>();
    /// <summary>
    /// Unlike Entitlements, this collection has no default and may be null.
    /// </summary>
    public IReadOnlyCollection<string>? AppliedEvents { get; init; }
    public ReconciliationTrigger Trigger { get; init; } = new();
    public string Now { get; init; } = "";
}

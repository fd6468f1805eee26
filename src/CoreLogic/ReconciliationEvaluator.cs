/*
 * Turns persisted entitlement records plus one reconciliation trigger into downgrade events and
 * per-capability states. ReconcileEntitlements validates each record and asks EvaluateTrigger
 * whether the trigger hits it. It then chooses grace or revoked and builds an event id from the
 * reason, anchor time, capability, axis and source. Ids already in the applied set are counted
 * instead of emitted. The updated records go to BuildCapabilities, which groups them by capability
 * key and keeps the highest-ranked status. ReasonId, AxisId and TriggerTypeId supply the strings
 * used in event ids and in the event trigger field.
 */
using System.Globalization;
using SelvoNor.Entitlement;

namespace SelvoNor.CoreLogic;

/// <summary>Reconciled per-capability outcome.</summary>
public sealed class ReconciliationResult
{
    public IReadOnlyList<CapabilityReconciledState> Capabilities { get; init; } = Array.Empty<CapabilityReconciledState>();
    public IReadOnlyList<DowngradeEvent> PendingEvents { get; init; } = Array.Empty<DowngradeEvent>();
    /// <summary>
    /// Always equal to PendingEvents.Count.
    /// </summary>
    public int EmittedCount { get; init; }
    /// <summary>
    /// Number of status changes whose event id was already in AppliedEvents, so no event was
    /// produced for them.
    /// </summary>
    public int SkippedAlreadyApplied { get; init; }
    /// <summary>
    /// True whenever PendingEvents is empty, including when no record changed status at all.
    /// </summary>
    public bool IdempotentReplay { get; init; }
    public IReadOnlyList<ClaimRestriction> ClaimRestrictions { get; init; } = Array.Empty<ClaimRestriction>();
}

/// <summary>
/// Pure reconciliation of persisted entitlement records into a downgrade-event stream and
/// capability states. No I/O; deterministic; idempotent (replaying the same input yields no
/// new events). A capability takes the strongest status among its records.
/// </summary>
public static class ReconciliationEvaluator
{
    /// <summary>
    /// BuildCapabilities takes the highest rank among a capability's records, so one Granted record
    /// keeps the capability Granted even if the others are Revoked.
    /// </summary>
    private static readonly Dictionary<EntitlementStatus, int> StatusRank = new()
    {
        { EntitlementStatus.Granted, 2 },
        { EntitlementStatus.Grace, 1 },
        { EntitlementStatus.Revoked, 0 },
    };

    public static ReconciliationResult ReconcileEntitlements(ReconciliationInput input)
    {
        // Both timestamps become Unix milliseconds; a missing or unparseable value throws
        // InvalidOperationException naming the field.
        long nowMs = ParseTime(input.Now, "now");
        long triggerMs = ParseTime(input.Trigger.At, "trigger.at");
        // A trigger dated after now is refused before any record is read, so no partial result is
        // produced.
        if (nowMs < triggerMs)
        {
            throw new InvalidOperationException(
                $"clock rollback: now({input.Now}) < trigger.at({input.Trigger.At})");
        }

        // A null AppliedEvents list counts as empty; ids match by exact ordinal comparison, so a
        // difference in letter case means a different event.
        var applied = new HashSet<string>(input.AppliedEvents ?? Array.Empty<string>(), StringComparer.Ordinal);
        var updatedRecords = new List<EntitlementRecordState>();
        var pendingEvents = new List<DowngradeEvent>();
        var restrictions = new List<ClaimRestriction>();
        int skippedAlreadyApplied = 0;

        foreach (var record in input.Entitlements)
        {
            if (string.IsNullOrEmpty(record.CapabilityKey))
            {
                throw new ArgumentException("entitlement record missing capabilityKey");
            }
            if (string.IsNullOrEmpty(record.SourceId))
            {
                throw new ArgumentException("entitlement record missing sourceId");
            }
            // Rejects numeric values outside the enum, which would otherwise fail the StatusRank
            // lookup in BuildCapabilities.
            if (!Enum.IsDefined(typeof(EntitlementStatus), record.Status))
            {
                throw new ArgumentException($"invalid entitlement status: {(int)record.Status}");
            }

            // A non-null decision means the trigger applies to this record; it is returned
            // whatever the record's current status, so an already revoked record can be hit again
            // without changing status.
            var decision = EvaluateTrigger(record, input.Trigger);

            // These defaults leave the record unchanged and claimable; only the two branches below
            // alter them.
            var newStatus = record.Status;
            DowngradeReason? reasonCode = null;
            string? revokeAt = null;
            bool claimable = true;
            string? heldFor = null;
            ClaimRecovery? recovery = null;
            string? at = null;

            if (decision != null)
            {
                // Lease expiry with active grace window → grace (non-claimable), grace expiry is deterministic.
                if (input.Trigger.Type == ReconciliationTriggerType.LeaseExpired && GraceActive(record, nowMs))
                {
                    // While GraceUntil is still later than now, lease expiry moves the record to
                    // grace and stores GraceUntil as the scheduled revoke time. A later run past
                    // that moment, with a trigger that does not hit the record, revokes it through
                    // the branch below.
                    newStatus = EntitlementStatus.Grace;
                    revokeAt = record.GraceUntil;
                }
                else
                {
                    newStatus = EntitlementStatus.Revoked;
                }

                reasonCode = decision.Reason;
                claimable = decision.Claimable;
                heldFor = decision.HeldForAccountId;
                recovery = decision.Recovery;
                // Lease expiry anchors the event at the record's own ValidUntil rather than the
                // trigger time, so reruns with later trigger times yield the same event id and are
                // skipped as applied.
                at = input.Trigger.Type == ReconciliationTriggerType.LeaseExpired
                    ? record.ValidUntil
                    : input.Trigger.At;
            }
            else if (record.Status == EntitlementStatus.Grace
                     && record.GraceUntil != null
                     && ParseTime(record.GraceUntil, "graceUntil") <= nowMs)
            {
                // Grace expired after a previous transition (empty-store/cold replay path):
                // emit a deterministic grace_exhausted downgrade anchored at the grace expiry.
                newStatus = EntitlementStatus.Revoked;
                reasonCode = DowngradeReason.GraceExhausted;
                at = record.GraceUntil;
            }

            // An event exists only for a real status change. A decision that leaves the status as
            // it was, such as grace again while still in grace, still updates the reason and claim
            // fields on the record state, but it emits and counts nothing.
            if (newStatus != record.Status)
            {
                // Both branches that change newStatus also set reasonCode, so it is non-null here.
                string eventId = EventIdFor(reasonCode!.Value, record, at);
                // Example: with applied holding "logout:T:k:commercial:s", a logout at T on that
                // record raises skippedAlreadyApplied instead of adding an event.
                if (!applied.Contains(eventId))
                {
                    // The trigger label reads grace_exhausted for the cold-replay branch even when
                    // the incoming trigger type is something else.
                    var @event = new DowngradeEvent
                    {
                        EventId = eventId,
                        Kind = "entitlement_downgraded",
                        Trigger = reasonCode.Value == DowngradeReason.GraceExhausted
                            ? "grace_exhausted"
                            : TriggerTypeId(input.Trigger.Type),
                        CapabilityKey = record.CapabilityKey,
                        Axis = record.Axis,
                        SourceId = record.SourceId,
                        FromStatus = record.Status,
                        ToStatus = newStatus,
                        Reason = reasonCode.Value,
                        At = at,
                        RevokeAt = revokeAt,
                        AccountId = record.AccountId,
                        Claimable = claimable,
                        HeldForAccountId = heldFor,
                        Recovery = recovery,
                    };
                    pendingEvents.Add(@event);
                }
                else
                {
                    skippedAlreadyApplied++;
                }
            }

            // Restrictions are collected for every account-switch hit, whether or not the status
            // changed or an event was emitted. Only an account-switch decision sets heldFor, and
            // it always carries a recovery, so the null-forgiving read holds.
            if (input.Trigger.Type == ReconciliationTriggerType.AccountSwitch
                && heldFor != null)
            {
                restrictions.Add(new ClaimRestriction
                {
                    CapabilityKey = record.CapabilityKey,
                    HeldForAccountId = heldFor,
                    Recovery = recovery!.Value,
                });
            }

            // Every record is carried forward, changed or not, so capabilities reflect all input
            // records.
            updatedRecords.Add(new EntitlementRecordState
            {
                CapabilityKey = record.CapabilityKey,
                Axis = record.Axis,
                SourceId = record.SourceId,
                AccountId = record.AccountId,
                Status = newStatus,
                Reason = reasonCode,
                RevokeAt = revokeAt,
                Claimable = claimable,
                HeldForAccountId = heldFor,
                Recovery = recovery,
            });
        }

        var capabilities = BuildCapabilities(updatedRecords);

        // Events are ordered by their raw At strings with ordinal comparison and then by event id,
        // so output order does not depend on input record order; a null At sorts first.
        pendingEvents.Sort((left, right) =>
        {
            int byAt = string.CompareOrdinal(left.At, right.At);
            return byAt == 0 ? string.CompareOrdinal(left.EventId, right.EventId) : byAt;
        });

        return new ReconciliationResult
        {
            Capabilities = capabilities,
            PendingEvents = pendingEvents,
            EmittedCount = pendingEvents.Count,
            SkippedAlreadyApplied = skippedAlreadyApplied,
            IdempotentReplay = pendingEvents.Count == 0,
            ClaimRestrictions = restrictions,
        };
    }

    /// <summary>
    /// Any status other than Granted or Grace, including undefined values, maps to "revoked".
    /// </summary>
    public static string StatusId(EntitlementStatus status)
    {
        return status switch
        {
            EntitlementStatus.Granted => "granted",
            EntitlementStatus.Grace => "grace",
            _ => "revoked",
        };
    }

    public static string AxisId(EntitlementAxis axis)
    {
        // Any axis other than Commercial gives "hardware".
        return axis == EntitlementAxis.Commercial ? "commercial" : "hardware";
    }

    public static string ReasonId(DowngradeReason reason)
    {
        // GraceExhausted and any unlisted value fall through to "grace_exhausted".
        return reason switch
        {
            DowngradeReason.LeaseExpired => "lease_expired",
            DowngradeReason.CompanionLost => "companion_lost",
            DowngradeReason.Logout => "logout",
            DowngradeReason.IdentitySwitch => "identity_switch",
            _ => "grace_exhausted",
        };
    }

    public static string RecoveryId(ClaimRecovery recovery)
    {
        // Only ManualReview has its own string; every other value gives "none".
        return recovery == ClaimRecovery.ManualReview ? "manual_review" : "none";
    }

    public static string TriggerTypeId(ReconciliationTriggerType type)
    {
        // AccountSwitch and any unlisted value give "account_switch".
        return type switch
        {
            ReconciliationTriggerType.LeaseExpired => "lease_expired",
            ReconciliationTriggerType.CompanionLost => "companion_lost",
            ReconciliationTriggerType.Logout => "logout",
            _ => "account_switch",
        };
    }

    public static string EventIdFor(DowngradeReason reason, PersistedEntitlement record, string? at)
    {
        // The layout is reason:at:capability:axis:source, so Logout at T for key k, commercial,
        // source s gives "logout:T:k:commercial:s". A null at leaves an empty segment, as in
        // "logout::k:commercial:s". Neither account nor status is part of the id, so the same
        // transition replays to the same id.
        return $"{ReasonId(reason)}:{at}:{record.CapabilityKey}:{AxisId(record.Axis)}:{record.SourceId}";
    }

    private static List<CapabilityReconciledState> BuildCapabilities(List<EntitlementRecordState> records)
    {
        // Ordinal sorted keys make the capability list come out in key order regardless of record
        // order.
        var groups = new SortedDictionary<string, List<EntitlementRecordState>>(StringComparer.Ordinal);
        foreach (var record in records)
        {
            if (!groups.TryGetValue(record.CapabilityKey, out var list))
            {
                list = new List<EntitlementRecordState>();
                groups[record.CapabilityKey] = list;
            }
            list.Add(record);
        }

        var capabilities = new List<CapabilityReconciledState>();
        foreach (var (key, list) in groups)
        {
            // Example: records Revoked (0) and Grace (1) give rank 1, so the capability is Grace.
            int keyRank = list.Max(record => StatusRank[record.Status]);
            var keyStatus = keyRank == StatusRank[EntitlementStatus.Granted]
                ? EntitlementStatus.Granted
                : keyRank == StatusRank[EntitlementStatus.Grace]
                    ? EntitlementStatus.Grace
                    : EntitlementStatus.Revoked;

            // A capability that is not Granted lists each distinct reason found on any of its
            // records, in first-seen order. This includes reasons on records that did not decide
            // the status.
            var reasons = keyStatus == EntitlementStatus.Granted
                ? new List<DowngradeReason>()
                : list
                    .Where(record => record.Reason.HasValue)
                    .Select(record => record.Reason!.Value)
                    .Distinct()
                    .ToList();

            capabilities.Add(new CapabilityReconciledState
            {
                CapabilityKey = key,
                Status = keyStatus,
                Reasons = reasons,
                Records = list,
            });
        }

        return capabilities;
    }

    /// <summary>
    /// Decides per trigger type whether the trigger applies to the record and returns null when it
    /// does not; each type filters on axis first, then on its own matching field.
    /// </summary>
    private static TriggerDowngrade? EvaluateTrigger(PersistedEntitlement record, ReconciliationTrigger trigger)
    {
        switch (trigger.Type)
        {
            case ReconciliationTriggerType.LeaseExpired:
                if (record.Axis != EntitlementAxis.Commercial)
                {
                    return null;
                }
                if (record.ValidUntil == null)
                {
                    return null;
                }
                // A trigger without a lease id matches every commercial record with a ValidUntil;
                // a trigger with one matches only records carrying the same id.
                if (trigger.LeaseId != null && record.LeaseId != trigger.LeaseId)
                {
                    return null;
                }
                // Expiry counts at equality: a ValidUntil equal to trigger.At still downgrades.
                // trigger.At is parsed again here for each record.
                if (ParseTime(record.ValidUntil, "validUntil") > ParseTime(trigger.At, "trigger.at"))
                {
                    return null;
                }
                return new TriggerDowngrade(DowngradeReason.LeaseExpired, true, null, null);

            case ReconciliationTriggerType.CompanionLost:
                if (record.Axis != EntitlementAxis.Hardware)
                {
                    return null;
                }
                // A trigger without a device key hits every hardware record; a trigger with one
                // hits only the matching device.
                if (trigger.DeviceKey != null && record.DeviceKey != trigger.DeviceKey)
                {
                    return null;
                }
                return new TriggerDowngrade(DowngradeReason.CompanionLost, true, null, null);

            case ReconciliationTriggerType.Logout:
                if (record.Axis != EntitlementAxis.Commercial)
                {
                    return null;
                }
                // Logout hits only commercial records tied to some account.
                if (record.AccountId == null)
                {
                    return null;
                }
                return new TriggerDowngrade(DowngradeReason.Logout, true, null, null);

            case ReconciliationTriggerType.AccountSwitch:
                if (record.Axis != EntitlementAxis.Commercial)
                {
                    return null;
                }
                // Only records of the account being left are affected.
                if (record.AccountId != trigger.FromAccountId)
                {
                    return null;
                }
                // Unlike the other triggers, the result is not claimable and is held for the
                // previous account. Recovery is ManualReview when the new identity is verified,
                // otherwise None.
                return new TriggerDowngrade(
                    DowngradeReason.IdentitySwitch,
                    false,
                    trigger.FromAccountId,
                    trigger.ToIdentityVerified ? ClaimRecovery.ManualReview : ClaimRecovery.None);

            default:
                // Reached for numeric trigger values outside the enum.
                throw new ArgumentException($"unknown trigger type: {trigger.Type}");
        }
    }

    private static bool GraceActive(PersistedEntitlement record, long nowMs)
    {
        // The test is strictly later than now, so at GraceUntil equal to now the grace is over,
        // matching the <= test in the cold-replay branch.
        return record.GraceUntil != null && ParseTime(record.GraceUntil, "graceUntil") > nowMs;
    }

    private static long ParseTime(string? iso, string label)
    {
        // Invariant culture keeps parsing independent of the machine's locale; null, empty or
        // unparseable input throws with the label in the message.
        if (string.IsNullOrEmpty(iso)
            || !DateTimeOffset.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value))
        {
            throw new InvalidOperationException("invalid " + label + " timestamp: " + iso);
        }
        return value.ToUnixTimeMilliseconds();
    }

    /// <summary>
    /// Immutable carrier of one trigger hit: the reason, claimability and, for account switches,
    /// the held-for account and recovery.
    /// </summary>
    private sealed class TriggerDowngrade
    {
        public TriggerDowngrade(DowngradeReason reason, bool claimable, string? heldForAccountId, ClaimRecovery? recovery)
        {
            Reason = reason;
            Claimable = claimable;
            HeldForAccountId = heldForAccountId;
            Recovery = recovery;
        }

        public DowngradeReason Reason { get; }

        public bool Claimable { get; }

        public string? HeldForAccountId { get; }

        public ClaimRecovery? Recovery { get; }
    }
}

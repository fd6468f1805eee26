using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

/// <summary>
/// Rebuilds the capability snapshot from persisted entitlement records (plus an optional
/// companion-hardware grant), runs the pure reconciler, applies the result to the store,
/// and appends pending downgrade events to the audit log.
///
/// <para>"Persisted entitlements" are the commercial records cached from the last server lease, read
/// back out of the store's signed-lease snapshot. The device grant is synthesised from the given
/// device key, never from the cache.</para>
/// </summary>
public sealed class EntitlementReconciliationService
{
    private readonly EntitlementStore _store;
    private readonly IDowngradeEventLog _log;

    public EntitlementReconciliationService(EntitlementStore store, IDowngradeEventLog? log = null)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _log = log ?? new FileDowngradeEventLog(null);
    }

    /// <summary>Lease outlived its grace window while the app was running / on resume.</summary>
    public ReconciliationResult RunLeaseExpiry(DateTimeOffset now)
    {
        return Reconcile(BuildTrigger(ReconciliationTriggerType.LeaseExpired, now), BuildCommercialRecords(), now);
    }

    /// <summary>The bound companion device disappeared (crash / forced stop).</summary>
    public ReconciliationResult RunCompanionLost(string deviceKey, DateTimeOffset now)
    {
        List<PersistedEntitlement> records = BuildCommercialRecords();
        // With no device key there is no hardware grant to withdraw, so only commercial records
        // are reconciled.
        if (!string.IsNullOrEmpty(deviceKey))
        {
            records.Add(new PersistedEntitlement
            {
                CapabilityKey = "capture.instant_replay",
                Axis = EntitlementAxis.Hardware,
                Status = EntitlementStatus.Granted,
                AccountId = null,
                SourceId = deviceKey,
                ValidUntil = null,
                GraceUntil = null,
                LeaseId = null,
                DeviceKey = deviceKey,
            });
        }
        return Reconcile(BuildTrigger(ReconciliationTriggerType.CompanionLost, now, deviceKey), records, now);
    }

    /// <summary>The user logged out.</summary>
    public ReconciliationResult RunLogout(DateTimeOffset now)
    {
        return Reconcile(BuildTrigger(ReconciliationTriggerType.Logout, now), BuildCommercialRecords(), now);
    }

    /// <summary>
    /// An account switch / re-login, passing the outgoing and incoming account ids and whether the
    /// incoming identity has been verified to the reconciler.
    /// </summary>
    public ReconciliationResult RunAccountSwitch(string? fromAccountId, string? toAccountId, bool toIdentityVerified, DateTimeOffset now)
    {
        return Reconcile(BuildTrigger(ReconciliationTriggerType.AccountSwitch, now, fromAccountId: fromAccountId, toAccountId: toAccountId, toIdentityVerified: toIdentityVerified), BuildCommercialRecords(), now);
    }

    private ReconciliationResult Reconcile(ReconciliationTrigger trigger, List<PersistedEntitlement> records, DateTimeOffset now)
    {
        IReadOnlyCollection<string> applied;
        // An unreadable log is treated as no applied events, so pending events may be produced
        // again rather than lost.
        try { applied = _log.AppliedEventIds; }
        catch (Exception) { applied = Array.Empty<string>(); }

        ReconciliationResult result = ReconciliationEvaluator.ReconcileEntitlements(new ReconciliationInput
        {
            Entitlements = records,
            Trigger = trigger,
            Now = FormatTs(now),
            AppliedEvents = applied
        });

        // Capabilities are applied before the log write so the reduced state takes effect even if
        // logging fails.
        _store.ApplyReconciledState(result.Capabilities);

        // Log failures are swallowed on purpose; the reconciled capability state must not depend
        // on audit persistence.
        try { _log.Append(result.PendingEvents); }
        catch (Exception) { /* log write failure must not block the safer capability state */ }

        return result;
    }

    /// <summary>
    /// Reads the cached commercial records out of the store's signed-lease snapshot. Each granted
    /// capability is treated as a persisted record with axis=commercial; hardware grants are added
    /// separately by the device-presence path.
    /// </summary>
    private List<PersistedEntitlement> BuildCommercialRecords()
    {
        List<PersistedEntitlement> records = new();
        string? json = _store.SignedSnapshotJson;
        if (string.IsNullOrEmpty(json)) return records;

        try
        {
            SignedLease? lease = JsonSerializer.Deserialize<SignedLease>(json);
            if (lease == null) return records;

            foreach (LeaseCapability capability in lease.Capabilities)
            {
                if (string.IsNullOrEmpty(capability.Key)) continue;
                // Only records with status exactly "granted" (case-sensitive) become persisted
                // entitlements; anything else is dropped.
                if (!string.Equals(capability.Status, "granted", StringComparison.Ordinal)) continue;

                // GrantId takes precedence over SourceId; a capability with neither is skipped
                // because the record needs a source.
                string sourceId = !string.IsNullOrEmpty(capability.GrantId)
                    ? capability.GrantId
                    : capability.SourceId;
                if (string.IsNullOrEmpty(sourceId)) continue;

                records.Add(new PersistedEntitlement
                {
                    CapabilityKey = capability.Key,
                    Axis = EntitlementAxis.Commercial,
                    Status = EntitlementStatus.Granted,
                    AccountId = string.IsNullOrEmpty(lease.AccountId) ? null : lease.AccountId,
                    SourceId = sourceId,
                    ValidUntil = EarliestTimestamp(capability.ValidUntil, lease.ExpiresAt),
                    GraceUntil = EarliestTimestamp(capability.ValidUntil, lease.LeaseUntil),
                    LeaseId = null,
                    DeviceKey = null,
                });
            }
        }
        catch (JsonException)
        {
            // corrupt snapshot - treat as no cached commercial state
        }

        return records;
    }

    /// <summary>
    /// Returns the original string of the earliest parseable timestamp, not a reformatted one;
    /// unparseable and blank values are ignored and all-unparseable gives null.
    /// </summary>
    private static string? EarliestTimestamp(params string?[] values)
    {
        DateTimeOffset? earliest = null;
        string? earliestRaw = null;
        foreach (string? value in values)
        {
            if (string.IsNullOrWhiteSpace(value)) continue;
            // Values without an offset are read as UTC. For example "2025-01-01T00:00:00Z" and
            // "2024-12-31T23:00:00-02:00" compare as 00:00 and 01:00 UTC, so the first wins.
            if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed))
            {
                if (earliest == null || parsed < earliest.Value)
                {
                    earliest = parsed;
                    earliestRaw = value;
                }
            }
        }
        return earliestRaw;
    }

    private static ReconciliationTrigger BuildTrigger(
        ReconciliationTriggerType type,
        DateTimeOffset now,
        string? deviceKey = null,
        string? fromAccountId = null,
        string? toAccountId = null,
        bool toIdentityVerified = false)
    {
        return new ReconciliationTrigger
        {
            Type = type,
            At = FormatTs(now),
            DeviceKey = deviceKey,
            FromAccountId = fromAccountId,
            ToAccountId = toAccountId,
            ToIdentityVerified = toIdentityVerified,
        };
    }

    /// <summary>
    /// Fixed UTC format with milliseconds and a literal Z keeps timestamps comparable as strings in
    /// the reconciler input.
    /// </summary>
    internal static string FormatTs(DateTimeOffset value)
    {
        // UtcDateTime drops the offset, so a local 10:00+02:00 is written as 08:00:00.000Z.
        return value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
    }
}

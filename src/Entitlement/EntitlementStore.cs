/*
 * Keeps the client's view of commercial and hardware entitlements. It holds a signed lease JSON
 * accepted through ApplyVerifiedLease, a trusted-clock anchor, a per-account record of which
 * accounts have moved to lease schema 2 or 3, and an overlay of downgrade statuses fed by
 * reconciliation. Queries such as Decide, CommercialStatus and the membership source lists first
 * run EnforceTrustedClock. They then take either the schema 2/3 membership path through
 * TryGetMembershipV2 or the schema 1 path, which parses capabilities out of the cached JSON and
 * applies the overlay. A granted ApplyVerifiedLease must come first, because it sets the clock
 * anchor, the session account, the snapshot and Verified together. The schema set and lease
 * watermarks are guarded by _membershipSchemaGate, while the remaining fields are read and written
 * without a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;
    /// <summary>
    /// Changes to HardwareGrant, SignedSnapshotJson, SnapshotRevision, Verified and
    /// ReconciliationRevision are announced through PropertyChanged. ReconciliationRevision is
    /// incremented whenever the session account, the overlay or the accepted lease changes the
    /// effective entitlements.
    /// </summary>
    public sealed class EntitlementStore : INotifyPropertyChanged
    {
        /// <summary>
        /// When false, TryGetMembershipV2 fails and Decide never passes a server grant on. The
        /// schema 1 branch of CommercialStatus and CommercialGranted do not read this flag.
        /// </summary>
        private readonly bool _commercialEnforcementEnabled;
        /// <summary>
        /// Injectable so that tests can drive wall time; the default reads the system UTC clock.
        /// </summary>
        private readonly Func<DateTimeOffset> _utcNow;
        /// <summary>
        /// Only differences between two readings are used, so the origin of this clock does not
        /// matter.
        /// </summary>
        private readonly Func<TimeSpan> _monotonicNow;
        /// <summary>
        /// The wall clock may fall up to five minutes behind the anchored time before trusted time
        /// is refused.
        /// </summary>
        private static readonly TimeSpan ClockRollbackTolerance = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Set together with _clockAnchorMonotonic only on a granted ApplyVerifiedLease. While
        /// either is null, EnforceTrustedClock passes and TryGetTrustedNow fails.
        /// </summary>
        private DateTimeOffset? _clockAnchorUtc;
        private TimeSpan? _clockAnchorMonotonic;
        private bool _hardwareGrant;
        /// <summary>
        /// Accounts known to hold a schema 2 or 3 lease, compared ordinally. Entries are only ever
        /// added, never removed, and every access happens under _membershipSchemaGate.
        /// </summary>
        private readonly HashSet<string> _v2Accounts =
            new(StringComparer.Ordinal);
        private readonly object _membershipSchemaGate = new();
        /// <summary>
        /// Highest accepted revision and issued_at per account. ApplyVerifiedLease uses these
        /// values to refuse a lease that goes back in revision or issue time.
        /// </summary>
        private readonly Dictionary<string, AccountLeaseWatermark> _v2AccountLeases =
            new(StringComparer.Ordinal);
        /// <summary>
        /// Parsed membership bound to one account and to the exact lease text. The
        /// SignedSnapshotJson setter clears it, and TryGetMembershipV2 reads it through
        /// Volatile.Read.
        /// </summary>
        private TrustedMembershipState? _trustedMembershipV2;
        /// <summary>
        /// Starts null and can be set back to null through the property setter, despite the
        /// non-nullable declaration.
        /// </summary>
        private string _signedSnapshotJson;
        private int _snapshotRevision;
        private bool _verified;
        /// <summary>
        /// Holds either an id that passed CanonicalAccountId.IsValid or null.
        /// </summary>
        private string? _currentSessionAccountId;
        private string? _hardwareSourceId;
        private int _reconciliationRevision;
        /// <summary>
        /// Keys combine capability, axis, source id and, for the commercial axis only, the account.
        /// ApplyReconciledState writes only statuses other than Granted here.
        /// </summary>
        private readonly Dictionary<RecordKey, EntitlementStatus> _downgradeOverlay = new();

        public EntitlementStore(
            bool commercialEnforcementEnabled = false,
            Func<DateTimeOffset>? utcNow = null,
            Func<TimeSpan>? monotonicNow = null)
        {
            _commercialEnforcementEnabled = commercialEnforcementEnabled;
            _utcNow = utcNow ?? (() => DateTimeOffset.UtcNow);
            // The timestamp is converted to seconds, so 30,000,000 ticks at a frequency of
            // 10,000,000 reads as 3 seconds.
            _monotonicNow = monotonicNow ?? (() => TimeSpan.FromSeconds(
                Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency));
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// With no session account this reports whether any account is on schema 2/3; with an
        /// account, whether that account is.
        /// </summary>
        public bool UsesMembershipV2
        {
            get
            {
                lock (_membershipSchemaGate)
                    return _currentSessionAccountId is null
                        ? _v2Accounts.Count > 0
                        : _v2Accounts.Contains(_currentSessionAccountId);
            }
        }

        internal bool CommercialEnforcementEnabled => _commercialEnforcementEnabled;

        /// <summary>
        /// Returns false for an invalid id, for an account already marked v2 in memory, or when the
        /// watermark is unreadable, demands v2 or lists the account. A failing Read also returns
        /// false. A null watermark passes all three `!= true` checks, so the result is true.
        /// </summary>
        public bool CanReadLegacyMembership(
            string account,
            IWatermarkStore watermarks)
        {
            if (!CanonicalAccountId.IsValid(account)) return false;
            lock (_membershipSchemaGate)
                if (_v2Accounts.Contains(account)) return false;
            try
            {
                var watermark = watermarks.Read();
                return watermark?.Unreadable != true
                    && watermark?.RequireV2 != true
                    && watermark?.V2Accounts?.Contains(account) != true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Succeeds only when enforcement is on, the account uses v2, the clock and lease are
        /// current, the snapshot is verified, and the cached state matches both the session account
        /// and the current lease text.
        /// </summary>
        public bool TryGetMembershipV2(
            out CommercialMembershipV2? membership,
            out DateTimeOffset now)
        {
            membership = null;
            now = default;
            // The state is read once so that every comparison below works against the same object.
            var state = Volatile.Read(ref _trustedMembershipV2);
            var account = _currentSessionAccountId;
            // EnforceTrustedClock can set Verified to false, which is why Verified is tested after
            // it.
            if (!_commercialEnforcementEnabled
                || !UsesMembershipV2
                || !EnforceTrustedClock()
                || !Verified
                || state == null
                || state.AccountId != account
                || state.LeaseJson != SignedSnapshotJson
                || !TryGetTrustedNow(out now))
                return false;
            // The checks are repeated because the lease, session account or Verified flag may have
            // changed while the first checks ran; a mismatch here means the state read earlier no
            // longer applies.
            if (account != _currentSessionAccountId
                || !ReferenceEquals(state, Volatile.Read(ref _trustedMembershipV2))
                || !Verified)
                return false;
            membership = state.Membership;
            return true;
        }

        /// <summary>
        /// This is the schema-independent lease check. It also requires lease_until to still lie
        /// after the trusted time it returns.
        /// </summary>
        public bool HasCurrentVerifiedAccountLease(
            string account,
            out DateTimeOffset trustedNow)
        {
            trustedNow = default;
            return CanonicalAccountId.IsValid(account)
                && account == _currentSessionAccountId
                && EnforceTrustedClock()
                && Verified
                && SnapshotBelongsToCurrentSession()
                && TryGetTrustedNow(out trustedNow)
                && !SnapshotLeaseUntilPassed(trustedNow);
        }
        public bool HardwareGrant
        {
            get => _hardwareGrant;
            set
            {
                if (_hardwareGrant == value) return;
                _hardwareGrant = value;
                OnPropertyChanged(nameof(HardwareGrant));
            }
        }
        /// <summary>
        /// Any change to the text drops _trustedMembershipV2, so parsed membership can never pair
        /// with different JSON. ApplyVerifiedLease relies on this by rebuilding the state after it
        /// assigns this property.
        /// </summary>
        public string? SignedSnapshotJson
        {
            get => _signedSnapshotJson;
            set
            {
                if (_signedSnapshotJson == value) return;
                _signedSnapshotJson = value!;
                _trustedMembershipV2 = null;
                OnPropertyChanged(nameof(SignedSnapshotJson));
            }
        }
        public int SnapshotRevision
        {
            get => _snapshotRevision;
            set
            {
                if (_snapshotRevision == value) return;
                _snapshotRevision = value;
                OnPropertyChanged(nameof(SnapshotRevision));
            }
        }
        public bool Verified
        {
            get => _verified;
            set
            {
                if (_verified == value) return;
                _verified = value;
                OnPropertyChanged(nameof(Verified));
            }
        }

        /// <summary>
        /// An invalid id collapses to null. The revision is bumped only when the canonical value
        /// actually changes.
        /// </summary>
        public void SetCurrentSessionAccountId(string? accountId)
        {
            var canonical = CanonicalAccountId.IsValid(accountId)
                ? accountId
                : null;
            if (string.Equals(_currentSessionAccountId, canonical, StringComparison.Ordinal))
                return;
            _currentSessionAccountId = canonical;
            ReconciliationRevision++;
        }

        public int ReconciliationRevision
        {
            get => _reconciliationRevision;
            private set
            {
                if (_reconciliationRevision == value) return;
                _reconciliationRevision = value;
                OnPropertyChanged(nameof(ReconciliationRevision));
            }
        }

        /// <summary>
        /// A grant records the device key as the hardware source id and removes the overlay entry
        /// for "capture.instant_replay" on the hardware axis under that key. A revoke clears the
        /// source id but leaves overlay entries in place.
        /// </summary>
        public void ApplyHardwareGrant(bool granted, string? deviceKey)
        {
            var changed = false;
            if (granted)
            {
                _hardwareSourceId = deviceKey;
                if (!string.IsNullOrEmpty(deviceKey))
                    changed = _downgradeOverlay.Remove(new RecordKey(
                        "capture.instant_replay",
                        EntitlementAxis.Hardware,
                        deviceKey,
                        null));
            }
            else
            {
                _hardwareSourceId = null;
            }
            HardwareGrant = granted;
            // Only a removed overlay entry bumps the revision; the HardwareGrant setter raises its
            // own change event.
            if (changed) ReconciliationRevision++;
        }

        /// <summary>
        /// A null list is ignored.
        /// </summary>
        public void ApplyReconciledState(
            IReadOnlyList<CapabilityReconciledState> capabilities)
        {
            if (capabilities is null) return;
            var changed = false;
            foreach (var capability in capabilities)
            foreach (var record in capability.Records)
            {
                // Granted records are skipped, so a later Granted record does not remove a
                // downgrade stored earlier for the same key.
                if (record.Status == EntitlementStatus.Granted) continue;
                var account = record.Axis == EntitlementAxis.Commercial
                    ? record.AccountId : null;
                // Commercial records need a canonical account. Records on other axes are keyed
                // with a null account.
                if (record.Axis == EntitlementAxis.Commercial
                    && !CanonicalAccountId.IsValid(account)) continue;
                var key = new RecordKey(
                    capability.CapabilityKey,
                    record.Axis,
                    record.SourceId,
                    account);
                // Example: a key stored as Revoked that arrives as Revoked again changes nothing
                // and bumps nothing. The same key arriving as Grace overwrites the entry and marks
                // a change.
                if (!_downgradeOverlay.TryGetValue(key, out var previous)
                    || previous != record.Status)
                {
                    _downgradeOverlay[key] = record.Status;
                    changed = true;
                }
            }
            if (changed) ReconciliationRevision++;
        }

        /// <summary>
        /// The result of EnforceTrustedClock is ignored here, but the call can clear Verified,
        /// which is checked next.
        /// </summary>
        public bool CommercialGranted(string key)
        {
            EnforceTrustedClock();
            return Verified
                && SnapshotBelongsToCurrentSession()
                && AxisEffectiveUnlocked(key, EntitlementAxis.Commercial);
        }

        /// <summary>
        /// The v2 branch answers only Granted or null, never a downgrade status. For
        /// "membership.pro" it grants when the effective tier cast to int is above zero. Other keys
        /// go through V2Capability, and an unmapped key yields null.
        /// </summary>
        public EntitlementStatus? CommercialStatus(string key)
        {
            if (UsesMembershipV2)
            {
                return TryGetMembershipV2(out var membership, out var now)
                    && (key == "membership.pro"
                            ? (int)membership!.EffectiveTier(now) > 0
                            : WindowsMembershipAccess.V2Capability(key) is { } capability
                                && membership!.Allows(capability, now))
                    ? EntitlementStatus.Granted
                    : null;
            }
            // Outside v2, the status comes from the snapshot plus overlay, and only while the
            // clock, the verification and the session ownership all hold.
            if (!EnforceTrustedClock() || !Verified || !SnapshotBelongsToCurrentSession())
                return null;
            return AxisEffectiveStatus(key, EntitlementAxis.Commercial);
        }

        /// <summary>
        /// In v2 this lists active, non-free sources that carry a ValidUntil. A v2 account whose
        /// membership is unavailable gets an empty list instead of falling back to the schema 1
        /// data.
        /// </summary>
        public IReadOnlyList<WindowsMembershipGrant> MembershipSources
        {
            get
            {
                if (TryGetMembershipV2(out var membership, out var now))
                    return membership!.ActiveSources(now)
                        .Where(source => source.Tier != "free"
                            && source.ValidUntil != null)
                        .Select(source => new WindowsMembershipGrant(
                            source.GrantId,
                            source.Source,
                            DateTimeOffset.Parse(
                                source.ValidUntil!,
                                System.Globalization.CultureInfo.InvariantCulture)))
                        .ToArray();
                if (UsesMembershipV2) return Array.Empty<WindowsMembershipGrant>();
                // The schema 1 path first requires Decide to grant "membership.pro" with hardware
                // not ready and runtime ready, and it also needs a trusted current time.
                if (!IsFeatureUnlocked("membership.pro", false, true)
                    || !TryGetTrustedNow(out var trustedNow))
                    return Array.Empty<WindowsMembershipGrant>();
                try
                {
                    using var document = JsonDocument.Parse(SignedSnapshotJson!);
                    // Only schema_version 1 with a capabilities array is read; anything else
                    // yields an empty list.
                    if (!(document.RootElement.TryGetProperty(
                              "schema_version",
                              out var schema)
                            && schema.TryGetInt32(out var schemaVersion)
                            && schemaVersion == 1)
                        || !(document.RootElement.TryGetProperty(
                              "capabilities",
                              out var capabilities)
                            && capabilities.ValueKind == JsonValueKind.Array))
                        return Array.Empty<WindowsMembershipGrant>();
                    var grants = new List<WindowsMembershipGrant>();
                    // Grants are deduplicated by grant id, and the first entry in the array wins.
                    var seenGrantIds = new HashSet<string>(StringComparer.Ordinal);
                    foreach (var item in capabilities.EnumerateArray())
                    {
                        if (item.ValueKind != JsonValueKind.Object) continue;
                        // An entry is dropped if it is not a granted "membership.pro", lacks a
                        // non-blank grant_id, a source or a parseable valid_until, or has already
                        // expired. An entry whose valid_until equals the trusted time counts as
                        // expired.
                        if (!ReadString(item, "key", out var key) || key != "membership.pro"
                            || !ReadString(item, "status", out var status) || status != "granted"
                            || !ReadString(item, "grant_id", out var grantId)
                            || string.IsNullOrWhiteSpace(grantId)
                            || !ReadString(item, "source", out var source)
                            || !ReadString(item, "valid_until", out var rawValidUntil)
                            || !DateTimeOffset.TryParse(
                                rawValidUntil,
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.AssumeUniversal
                                | System.Globalization.DateTimeStyles.AdjustToUniversal,
                                out var validUntil)
                            || validUntil <= trustedNow) continue;
                        // The overlay is looked up with the grant id as source id for the session
                        // account. A Grace downgrade keeps the grant, while any other downgrade
                        // status hides it.
                        if (_downgradeOverlay.TryGetValue(
                                new RecordKey(
                                    key,
                                    EntitlementAxis.Commercial,
                                    grantId,
                                    _currentSessionAccountId),
                                out var downgrade)
                            && downgrade is not (EntitlementStatus.Granted or EntitlementStatus.Grace))
                            continue;
                        if (seenGrantIds.Add(grantId))
                            grants.Add(new WindowsMembershipGrant(grantId, source, validUntil));
                    }
                    return grants.AsReadOnly();
                }
                catch (JsonException)
                {
                    // Malformed JSON yields an empty list rather than an exception.
                    return Array.Empty<WindowsMembershipGrant>();
                }
            }
        }

        /// <summary>
        /// In v2 this includes every non-free source, not only active ones, and At derives each
        /// source's state from from, until and now. Any tier other than "ultra" maps to Pro.
        /// </summary>
        public IReadOnlyList<WindowsMembershipSourceDetail> MembershipSourceDetails
        {
            get
            {
                if (TryGetMembershipV2(out var membership, out var now))
                    return membership!.Sources.Where(source => source.Tier != "free")
                        .Select(source =>
                        {
                            // The parse result is discarded, so from holds whatever Time writes to
                            // its out value.
                            CommercialMembershipV2.Time(source.ValidFrom, out var from);
                            DateTimeOffset? until = CommercialMembershipV2.Time(source.ValidUntil, out var parsed)
                                ? parsed : null;
                            return new WindowsMembershipSourceDetail(
                                source.GrantId,
                                source.Tier == "ultra"
                                    ? WindowsMembershipTier.Ultra
                                    : WindowsMembershipTier.Pro,
                                source.Cohort,
                                WindowsMembershipSourceDetail.Classify(
                                    source.Source,
                                    source.Cohort),
                                from,
                                until,
                                WindowsMembershipSourceDetail.At(from, until, now),
                                source.SourceId);
                        })
                        .ToArray();
                if (UsesMembershipV2) return Array.Empty<WindowsMembershipSourceDetail>();
                // Outside v2, each entry from MembershipSources is shown as a Pro source with the
                // "legacy_full_pro" cohort, no start time, Active state and an empty source id.
                return MembershipSources.Select(source =>
                        new WindowsMembershipSourceDetail(
                            source.GrantId,
                            WindowsMembershipTier.Pro,
                            "legacy_full_pro",
                            WindowsMembershipSourceDetail.Classify(
                                source.Source,
                                "legacy_full_pro"),
                            null,
                            source.ValidUntil,
                            WindowsMembershipSourceState.Active,
                            ""))
                    .ToArray();
            }
        }

        /// <summary>
        /// Only string-kind properties count. When false is returned, value is an empty string.
        /// </summary>
        private static bool ReadString(
            JsonElement element,
            string key,
            out string value)
        {
            value = "";
            if (!element.TryGetProperty(key, out var property)
                || property.ValueKind != JsonValueKind.String)
                return false;
            value = property.GetString() ?? "";
            return true;
        }

        /// <summary>
        /// In v2 this returns the latest ValidUntil among the active sources that match the key.
        /// DefaultIfEmpty followed by Max gives null when no source matches.
        /// </summary>
        public DateTimeOffset? CommercialValidUntil(string key)
        {
            if (UsesMembershipV2)
            {
                if (!TryGetMembershipV2(out var membership, out var now))
                    return null;
                return membership!
                    .ActiveSources(now)
                    .Where(source => source.ValidUntil != null
                        && (key == "membership.pro"
                            ? source.Tier != "free"
                            : WindowsMembershipAccess.V2Capability(key)
                                is { } capability
                                && source.Features.Contains(capability)))
                    .Select(source => (DateTimeOffset?)DateTimeOffset.Parse(
                        source.ValidUntil!,
                        System.Globalization.CultureInfo.InvariantCulture))
                    .DefaultIfEmpty()
                    .Max();
            }
            // The schema 1 branch answers only when CommercialGranted holds for the key.
            if (!CommercialGranted(key) || string.IsNullOrWhiteSpace(SignedSnapshotJson))
                return null;
            try
            {
                using var document = JsonDocument.Parse(SignedSnapshotJson);
                if (!document.RootElement.TryGetProperty("capabilities", out var capabilities)
                    || capabilities.ValueKind != JsonValueKind.Array)
                    return null;
                foreach (var item in capabilities.EnumerateArray())
                {
                    // The first granted entry with this key and a string valid_until decides the
                    // result; later entries are not examined.
                    if (item.ValueKind != JsonValueKind.Object
                        || !item.TryGetProperty("key", out var keyElement)
                        || keyElement.GetString() != key
                        || !item.TryGetProperty("status", out var statusElement)
                        || !string.Equals(statusElement.GetString(), "granted", StringComparison.Ordinal)
                        || !item.TryGetProperty("valid_until", out var validUntilElement)
                        || validUntilElement.ValueKind != JsonValueKind.String)
                        continue;
                    // This expiry test compares against the system clock's current UTC time.
                    return DateTimeOffset.TryParse(
                            validUntilElement.GetString(),
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                            out var validUntil)
                        && validUntil > DateTimeOffset.UtcNow
                        ? validUntil : null;
                }
            }
            catch (JsonException)
            {
            }

            return null;
        }

        /// <summary>
        /// Passes without checking anything when unverified or before any anchor exists. Otherwise
        /// it clears Verified, which raises PropertyChanged, when trusted time is unavailable or
        /// lease_until has passed. Once Verified is false, later calls return true again, so
        /// callers test Verified themselves.
        /// </summary>
        public bool EnforceTrustedClock()
        {
            if (!Verified || _clockAnchorUtc is null || _clockAnchorMonotonic is null)
                return true;
            if (!TryGetTrustedNow(out var trustedNow))
            {
                Verified = false;
                return false;
            }

            if (SnapshotLeaseUntilPassed(trustedNow))
            {
                Verified = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Trusted time is the anchor plus the monotonic time elapsed since anchoring, raised to
        /// the wall clock when the wall clock is ahead. Example: with an anchor at 12:00 and 10
        /// minutes elapsed, anchored time is 12:10. A wall clock of 12:03 fails because 12:03 plus
        /// 5 minutes is before 12:10. A wall clock of 12:06 yields 12:10, and 12:30 yields 12:30.
        /// </summary>
        private bool TryGetTrustedNow(out DateTimeOffset trustedNow)
        {
            trustedNow = default;
            if (_clockAnchorUtc is null || _clockAnchorMonotonic is null)
                return false;
            var elapsed = _monotonicNow() - _clockAnchorMonotonic.Value;
            // A monotonic reading below the anchor reading gives negative elapsed time and is
            // refused.
            if (elapsed < TimeSpan.Zero)
                return false;
            var anchoredNow = _clockAnchorUtc.Value + elapsed;
            var observedNow = _utcNow();
            // Do not let a clock moving backward survive behind a monotonic-only extension.
            if (observedNow + ClockRollbackTolerance < anchoredNow)
                return false;
            trustedNow = observedNow > anchoredNow ? observedNow : anchoredNow;
            return true;
        }

        /// <summary>
        /// A missing, non-string or unparseable lease_until counts as passed. A trusted time
        /// exactly equal to lease_until also counts as passed.
        /// </summary>
        private bool SnapshotLeaseUntilPassed(DateTimeOffset trustedNow)
        {
            if (string.IsNullOrEmpty(SignedSnapshotJson))
                return true;
            try
            {
                using var document = JsonDocument.Parse(SignedSnapshotJson);
                return !document.RootElement.TryGetProperty("lease_until", out var value)
                    || value.ValueKind != JsonValueKind.String
                    || !DateTimeOffset.TryParse(
                        value.GetString(),
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AdjustToUniversal
                        | System.Globalization.DateTimeStyles.AssumeUniversal,
                        out var leaseUntil)
                    || trustedNow >= leaseUntil;
            }
            catch (JsonException)
            {
                return true;
            }
        }

        /// <summary>
        /// The commercial signal comes from the snapshot and overlay outside v2, from the
        /// membership tier or capability in v2, and is false when the v2 membership is unavailable.
        /// </summary>
        public FeatureDecision Decide(string key, bool hardwareReady, bool runtimeReady, bool? deviceSlotGranted = null)
        {
            EnforceTrustedClock();
            bool commercial;
            if (!UsesMembershipV2)
            {
                commercial = AxisEffectiveUnlocked(key, EntitlementAxis.Commercial);
            }
            else if (TryGetMembershipV2(out var membership, out var now))
            {
                if (key == "membership.pro")
                    commercial = membership!.EffectiveTier(now)
                        != WindowsMembershipTier.Free;
                else
                    commercial = WindowsMembershipAccess.V2Capability(key) is { } capability
                        && membership!.Allows(capability, now);
            }
            else
            {
                commercial = false;
            }
            // The commercial signal counts only with enforcement on, a verified snapshot owned by
            // the session account, and is then passed to the registry on the Windows platform.
            var serverGranted = _commercialEnforcementEnabled
                && Verified
                && SnapshotBelongsToCurrentSession()
                && commercial;
            return CapabilityRegistry.Decide(key, Platform.Windows, hardwareReady, runtimeReady, serverGranted, deviceSlotGranted: deviceSlotGranted);
        }

        public bool IsFeatureUnlocked(string key, bool hardwareReady, bool runtimeReady, bool? deviceSlotGranted = null) =>
            Decide(key, hardwareReady, runtimeReady, deviceSlotGranted).Granted;

        /// <summary>
        /// Merges the persisted watermarks into memory, guards v2 accounts against downgrade or
        /// rollback, runs the validator, records the v2 watermark, and on a grant installs the
        /// lease, anchor and session account.
        /// </summary>
        public LeaseValidationResult ApplyVerifiedLease(
            string leaseJson, string signature, string kid, DateTimeOffset now,
            IWatermarkStore watermarkStore, ILeaseVerifier? verifier = null, string expectedRegion = "",
            string expectedAccountId = "")
        {
            bool requiresV2;
            lock (_membershipSchemaGate)
            {
                var schemaWatermark = watermarkStore.Read();
                // The v2 account set is a union; persisted entries add to memory but never remove
                // from it.
                foreach (var account in schemaWatermark?.V2Accounts
                    ?? Array.Empty<string>())
                    if (CanonicalAccountId.IsValid(account)) _v2Accounts.Add(account);
                foreach (var item in schemaWatermark?.AccountLeases
                    ?? new Dictionary<string, AccountLeaseWatermark>())
                {
                    if (!CanonicalAccountId.IsValid(item.Key) || item.Value == null)
                        continue;
                    // A persisted lease replaces the in-memory one only with a strictly higher
                    // revision.
                    if (!_v2AccountLeases.TryGetValue(item.Key, out var existing)
                        || item.Value.Revision > existing.Revision)
                        _v2AccountLeases[item.Key] = item.Value;
                }
                requiresV2 = _v2Accounts.Contains(expectedAccountId);
            }
            if (requiresV2)
            {
                try
                {
                    using var document = JsonDocument.Parse(leaseJson);
                    // A v2 account must present schema 2 or 3. Anything else is reported as a
                    // rollback and clears Verified.
                    if (!document.RootElement.TryGetProperty("schema_version", out var schema)
                        || !schema.TryGetInt32(out var schemaVersion)
                        || schemaVersion is not (2 or 3))
                    {
                        Verified = false;
                        return LeaseValidationResult.Rollback(
                            "v2 account cannot downgrade to v1");
                    }

                    lock (_membershipSchemaGate)
                    {
                        // Example: with an accepted revision 7 issued at 10:00, revision 6 is
                        // refused, and revision 7 issued at 09:00 is refused. Revision 7 issued at
                        // 10:00, or with an unparseable issued_at, passes, as does revision 8. A
                        // lease with no integer revision skips this check.
                        if (_v2AccountLeases.TryGetValue(expectedAccountId, out var acceptedLease)
                            && document.RootElement.TryGetProperty("revision", out var revisionElement)
                            && revisionElement.TryGetInt32(out var revision)
                            && (revision < acceptedLease.Revision
                                || (revision == acceptedLease.Revision
                                    && document.RootElement.TryGetProperty("issued_at", out var issuedAtElement)
                                    && issuedAtElement.ValueKind == JsonValueKind.String
                                    && DateTimeOffset.TryParse(
                                        issuedAtElement.GetString(),
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        System.Globalization.DateTimeStyles.AssumeUniversal,
                                        out var issuedAt)
                                    && DateTimeOffset.TryParse(
                                        acceptedLease.IssuedAt,
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        System.Globalization.DateTimeStyles.AssumeUniversal,
                                        out var previousIssuedAt)
                                    && issuedAt < previousIssuedAt)))
                        {
                            Verified = false;
                            return LeaseValidationResult.Rollback(
                                "v2 account revision rollback");
                        }
                    }
                }
                catch (JsonException)
                {
                    // JSON that fails to parse is reported as invalid only on this v2 path; the
                    // validator handles it otherwise.
                    Verified = false;
                    return LeaseValidationResult.Invalid("bad lease json");
                }
            }
            // The default verifier is loaded only when the caller supplies none.
            verifier ??= Ed25519LeaseVerifier.LoadDefault();
            var result = LeaseValidator.Validate(leaseJson, signature, kid, now, watermarkStore, verifier!, expectedRegion, expectedAccountId);
            // A schema 2/3 result marks the account as v2 and stores its watermark even when the
            // lease is not granted.
            if (result.Lease?.SchemaVersion is 2 or 3)
            {
                lock (_membershipSchemaGate)
                {
                    _v2Accounts.Add(expectedAccountId);
                    _v2AccountLeases[expectedAccountId] = new AccountLeaseWatermark(
                        result.Revision,
                        result.Lease.IssuedAt);
                }
            }
            if (result.Granted)
            {
                // The anchor is the lease issued_at when it parses, but never earlier than the
                // caller's now. Example: issued at 12:05 with now at 12:00 anchors at 12:05, while
                // issued at 11:00 anchors at 12:00.
                var proposedAnchor = result.Lease is not null
                    && DateTimeOffset.TryParse(
                        result.Lease.IssuedAt,
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.AssumeUniversal
                        | System.Globalization.DateTimeStyles.AdjustToUniversal,
                        out var leaseIssuedAt)
                    ? leaseIssuedAt
                    : now;
                _clockAnchorUtc = proposedAnchor > now ? proposedAnchor : now;
                // The monotonic reading is taken together with the UTC anchor, so elapsed time is
                // measured from this moment.
                _clockAnchorMonotonic = _monotonicNow();
                // The session account is set before the snapshot. The snapshot setter clears
                // _trustedMembershipV2, and the next statement rebuilds it; reversing these steps
                // would leave membership null.
                SetCurrentSessionAccountId(expectedAccountId);
                SignedSnapshotJson = leaseJson;
                _trustedMembershipV2 = result.Lease?.SchemaVersion is 2 or 3
                    && result.Lease.Membership is not null
                    ? new TrustedMembershipState(
                        expectedAccountId,
                        leaseJson,
                        result.Lease.Membership)
                    : null;
                if (_trustedMembershipV2 != null)
                    lock (_membershipSchemaGate)
                    {
                        _v2Accounts.Add(expectedAccountId);
                        _v2AccountLeases[expectedAccountId] = new AccountLeaseWatermark(
                            result.Revision,
                            result.Lease!.IssuedAt);
                    }
                // Verified is raised only after the snapshot, anchor and membership are in place,
                // so the gates never see a partial state.
                Verified = true;
                SnapshotRevision = result.Revision;
                // Once a caller accepts the account lease, server truth
                // supersedes cached commercial downgrades for that account.
                ClearCommercialOverlay(leaseJson);
                ReconciliationRevision++;
            }
            else
            {
                // A failed validation clears Verified but keeps the previous snapshot and anchor.
                Verified = false;
            }
            return result;
        }

        /// <summary>
        /// Grace counts as unlocked, the same as Granted.
        /// </summary>
        private bool AxisEffectiveUnlocked(string key, EntitlementAxis axis) =>
            AxisEffectiveStatus(key, axis) is EntitlementStatus.Granted or EntitlementStatus.Grace;
        /// <summary>
        /// The live source starts as Granted unless its exact overlay key says otherwise. Overlay
        /// entries for the same capability and axis but other sources can then raise the result by
        /// rank. Example: live source A with a Revoked entry for A, plus a Grace entry for B, ends
        /// as Grace. Without a live hardware source, any matching entry yields at least Revoked.
        /// </summary>
        private EntitlementStatus? AxisEffectiveStatus(string key, EntitlementAxis axis)
        {
            var sourceId = LiveSourceId(key, axis);
            // A commercial capability absent from the verified snapshot has no status at all,
            // whatever the overlay holds.
            if (axis == EntitlementAxis.Commercial && sourceId is null)
                return null;

            EntitlementStatus? status = null;
            if (sourceId is not null)
            {
                status = EntitlementStatus.Granted;
                var localAccount = axis == EntitlementAxis.Commercial
                    ? _currentSessionAccountId : null;
                if (_downgradeOverlay.TryGetValue(
                    new RecordKey(key, axis, sourceId, localAccount),
                    out var downgrade))
                    status = downgrade;
            }

            // An overlay emitted for another account must not downgrade this account.
            foreach (var downgrade in _downgradeOverlay)
            {
                if (downgrade.Key.Capability != key || downgrade.Key.Axis != axis)
                    continue;
                if (axis == EntitlementAxis.Commercial
                    && !string.Equals(
                        downgrade.Key.AccountId,
                        _currentSessionAccountId,
                        StringComparison.Ordinal))
                    continue;
                // The live source's own entry was already applied above.
                if (sourceId is not null && downgrade.Key.SourceId == sourceId)
                    continue;
                // A matching entry with no live source starts the status at Revoked, the lowest
                // rank.
                status ??= EntitlementStatus.Revoked;
                if (StatusRank(downgrade.Value)
                    > StatusRank(status.Value))
                    status = downgrade.Value;
            }
            return status ?? null;
        }

        /// <summary>
        /// The commercial source requires a verified session snapshot containing the key as granted
        /// and unexpired. An empty string stands for a grant with no grant_id or source_id. The
        /// hardware source is the device key, or an empty string.
        /// </summary>
        private string? LiveSourceId(string key, EntitlementAxis axis)
        {
            if (axis == EntitlementAxis.Commercial)
            {
                if (!Verified || !SnapshotBelongsToCurrentSession()
                    || !SnapshotContainsKey(key))
                    return null;
                return SnapshotSourceId(key) ?? "";
            }

            if (!HardwareGrant) return null;
            return _hardwareSourceId ?? "";
        }

        /// <summary>
        /// The snapshot's account_id must equal the session account exactly; both are required.
        /// </summary>
        private bool SnapshotBelongsToCurrentSession()
        {
            if (!CanonicalAccountId.IsValid(_currentSessionAccountId)
                || string.IsNullOrEmpty(SignedSnapshotJson))
                return false;
            try
            {
                using var document = JsonDocument.Parse(SignedSnapshotJson);
                return document.RootElement.TryGetProperty(
                        "account_id", out var account)
                    && account.ValueKind == JsonValueKind.String
                    && string.Equals(
                        account.GetString(),
                        _currentSessionAccountId,
                        StringComparison.Ordinal);
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Read-only source identity used only after the cached lease has passed
        /// the normal validation, clock and Core commercial gates.
        /// </summary>
        private string? SnapshotSourceId(string key)
        {
            // Only the first capability entry with a matching key is read, and grant_id is
            // preferred over source_id.
            if (string.IsNullOrEmpty(SignedSnapshotJson)) return null;
            try
            {
                using var document = JsonDocument.Parse(SignedSnapshotJson);
                if (!document.RootElement.TryGetProperty("capabilities", out var capabilities)
                    || capabilities.ValueKind != JsonValueKind.Array)
                    return null;
                foreach (var item in capabilities.EnumerateArray())
                {
                    if (item.ValueKind != JsonValueKind.Object
                        || !item.TryGetProperty("key", out var keyElement)
                        || keyElement.ValueKind != JsonValueKind.String
                        || keyElement.GetString() != key)
                        continue;
                    if (item.TryGetProperty("grant_id", out var grant)
                        && grant.ValueKind == JsonValueKind.String
                        && !string.IsNullOrEmpty(grant.GetString()))
                        return grant.GetString();
                    if (item.TryGetProperty("source_id", out var source)
                        && source.ValueKind == JsonValueKind.String
                        && !string.IsNullOrEmpty(source.GetString()))
                        return source.GetString();
                    return null;
                }
            }
            catch (JsonException) { }
            return null;
        }

        /// <summary>
        /// Removes every commercial overlay entry of the session account. The keys are copied into
        /// a list first, so the dictionary is not modified while it is being enumerated.
        /// </summary>
        private void ClearCommercialOverlay(string acceptedLeaseJson)
        {
            var cleared = false;
            foreach (var key in _downgradeOverlay.Keys
                         .Where(k => k.Axis == EntitlementAxis.Commercial
                                     && string.Equals(
                                         k.AccountId,
                                         _currentSessionAccountId,
                                         StringComparison.Ordinal))
                         .ToList())
            {
                _downgradeOverlay.Remove(key);
                cleared = true;
            }
            if (cleared) ReconciliationRevision++;
        }
        /// <summary>
        /// "membership.hardware_benefits" never counts as contained. Any entry sharing a grant_id
        /// with a hardware_benefits entry is skipped, so a "membership.pro" entry with grant g1 is
        /// ignored when a hardware_benefits entry also carries g1.
        /// </summary>
        private bool SnapshotContainsKey(string key)
        {
            if (string.IsNullOrEmpty(SignedSnapshotJson)) return false;
            try
            {
                using var document = JsonDocument.Parse(SignedSnapshotJson);
                if (!document.RootElement.TryGetProperty("capabilities", out var capabilities)
                    || capabilities.ValueKind != JsonValueKind.Array)
                    return false;
                if (key == "membership.hardware_benefits")
                    return false;
                var grantIdentities = capabilities
                    .EnumerateArray()
                    .Where(item => item.ValueKind == JsonValueKind.Object
                        && item.TryGetProperty("key", out var k)
                        && k.ValueKind == JsonValueKind.String
                        && k.GetString() == "membership.hardware_benefits"
                        && item.TryGetProperty("grant_id", out var grantId)
                        && grantId.ValueKind == JsonValueKind.String
                        && !string.IsNullOrEmpty(grantId.GetString()))
                    .Select(item => item.GetProperty("grant_id").GetString()!)
                    .ToHashSet(StringComparer.Ordinal);
                foreach (var item in capabilities.EnumerateArray())
                {
                    if (item.ValueKind != JsonValueKind.Object) continue;
                    if (item.TryGetProperty("grant_id", out var grantId)
                        && grantId.ValueKind == JsonValueKind.String
                        && grantIdentities.Contains(grantId.GetString() ?? ""))
                        continue;
                    if (!item.TryGetProperty("key", out var k)
                        || k.ValueKind != JsonValueKind.String || k.GetString() != key)
                        continue;
                    if (!item.TryGetProperty("status", out var status)
                        || status.ValueKind != JsonValueKind.String
                        || !string.Equals(status.GetString(), "granted", StringComparison.Ordinal))
                        continue;
                    // Without an anchor there is nothing whose timing this cache can attest.
                    if (_clockAnchorUtc is null || _clockAnchorMonotonic is null)
                        return true;
                    // The first granted entry for the key decides the result: it must have a
                    // string valid_until later than the trusted time.
                    return TryGetTrustedNow(out var trustedNow)
                        && item.TryGetProperty("valid_until", out var validUntil)
                        && validUntil.ValueKind == JsonValueKind.String
                        && DateTimeOffset.TryParse(
                            validUntil.GetString(),
                            System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AssumeUniversal
                            | System.Globalization.DateTimeStyles.AdjustToUniversal,
                            out var until)
                        && trustedNow < until;
                }
                return false;
            }
            catch (JsonException) { return false; }
        }
        /// <summary>
        /// Only Granted and Grace outrank other statuses; every other status ranks 0.
        /// </summary>
        private static int StatusRank(EntitlementStatus status) => status switch
        {
            EntitlementStatus.Granted => 2,
            EntitlementStatus.Grace => 1,
            _ => 0
        };

        /// <summary>
        /// TryGetMembershipV2 compares both AccountId and LeaseJson before trusting Membership.
        /// </summary>
        private sealed record TrustedMembershipState(
            string AccountId,
            string LeaseJson,
            CommercialMembershipV2 Membership);

        /// <summary>
        /// Record struct equality compares all four members, with ordinal string comparison.
        /// AccountId is null for non-commercial axes.
        /// </summary>
        private readonly record struct RecordKey(
            string Capability,
            EntitlementAxis Axis,
            string SourceId,
            string? AccountId);

        /// <summary>
        /// Handlers run synchronously on the thread that made the change.
        /// </summary>
        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

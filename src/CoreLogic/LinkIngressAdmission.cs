/*
 * Admits Link receiving sources under one lock, keyed by owner, with each reservation stored under
 * a fresh generation. Reserve checks for conflicts and the owner limit, records a pending entry
 * and returns a lease. The lease's CommitOrThrow later confirms that entry against the current
 * limit. Dispose releases the entry, while RetainUntilProcessExit detaches the lease so the entry
 * is never released. The owner map, the generation counter and the poison reason are shared, and
 * every access to them happens under _gate.
 */
namespace SelvoNor.CoreLogic;

/// <summary>
/// Used counts owners, not entries, so one owner holding several reservations counts once.
/// </summary>
internal readonly record struct PririliaLinkIngressAdmissionSnapshot(
    int Used,
    IReadOnlyList<string> StableDeviceIds,
    bool IsPoisoned,
    string? PoisonReason);

internal readonly record struct PririliaLinkIngressEntitlementChange(
    int PreviousLimit,
    int CurrentLimit,
    bool IsVerified,
    bool IsSigned,
    PririliaLinkIngressEntitlementChangeKind Kind);

// A lease becomes authoritative only after this same lock revalidates its generation and current license limit.
internal sealed class PririliaLinkIngressAdmissionRegistry
{
    private readonly object _gate = new();
    /// <summary>
    /// Maps owner to generation to entry, so one owner may hold several reservations at once.
    /// </summary>
    private readonly Dictionary<Guid, Dictionary<long, Entry>> _owners = new();
    /// <summary>
    /// Pre-incremented, so the first generation is 1, and later reservations always get larger
    /// numbers.
    /// </summary>
    private long _nextGeneration;
    /// <summary>
    /// Only the first reason is kept, and the code shown never clears it.
    /// </summary>
    private string? _poisonReason;

    internal PririliaLinkIngressAdmissionLease Reserve(
        Guid owner,
        string stableDeviceId,
        string host,
        int port,
        int limit)
    {
        if (owner == Guid.Empty)
            throw new ArgumentException("A Link ingress owner is required.", nameof(owner));
        var deviceId = PririliaLinkPendingProfile.CanonicalDeviceId(stableDeviceId);
        var endpoint = host?.Trim() ?? "";
        // A null or blank host becomes an empty string and is rejected, as is any port outside 1
        // to 65535.
        if (endpoint.Length == 0 || port is < 1 or > 65_535)
            throw new ArgumentException("A valid Link endpoint is required.");
        if (limit is < 1 or > 8)
            throw new PririliaLinkIngressAdmissionException("The signed Link receiving-source limit is unavailable.");

        lock (_gate)
        {
            if (_poisonReason is { } poisonReason)
                throw new PririliaLinkIngressAdmissionException(
                    $"PRIRILIA Link receiving is unavailable until restart: {poisonReason}");

            // Conflicts are checked only against other owners, so an owner may reserve its own
            // device or endpoint again. Hosts match case-insensitively, and an empty device id
            // never conflicts.
            foreach (var (existingOwner, generations) in _owners)
            {
                if (existingOwner == owner)
                    continue;
                foreach (var entry in generations.Values)
                {
                    if (deviceId.Length > 0 &&
                        string.Equals(entry.StableDeviceId, deviceId, StringComparison.Ordinal))
                        throw new PririliaLinkIngressAdmissionException("This PRIRILIA Link device is already connected.");
                    if (entry.Port == port && string.Equals(entry.Host, endpoint, StringComparison.OrdinalIgnoreCase))
                        throw new PririliaLinkIngressAdmissionException("This PRIRILIA Link endpoint is already in use.");
                }
            }

            // An existing owner can always add another entry, but a new owner is refused once the
            // owner count reaches the limit. For example, with limit 2 and owners A and B held, C
            // is rejected while A is accepted.
            if (!_owners.ContainsKey(owner) && _owners.Count >= limit)
                throw new PririliaLinkIngressAdmissionException(
                    "The simultaneous PRIRILIA Link receiving-source limit has been reached.");

            // checked makes a wrapped counter throw OverflowException instead of reusing a
            // generation.
            var generation = checked(++_nextGeneration);
            if (!_owners.TryGetValue(owner, out var entries))
            {
                entries = new Dictionary<long, Entry>();
                _owners.Add(owner, entries);
            }
            // Every entry of an owner keeps that owner's earliest reservation generation, so the
            // owner holds its place in the commit queue. For example, entries made at 3 and then 7
            // both carry 3.
            var ownerReservationGeneration = entries.Count == 0
                ? generation
                : entries.Values.Min(entry => entry.OwnerReservationGeneration);
            // A new entry for an owner that already has a commitment inherits it, so it can commit
            // later without taking another slot.
            var continuesCommittedOwner = entries.Values.Any(entry =>
                entry.IsCommitted || entry.ContinuesCommittedOwner);
            entries.Add(
                generation,
                new Entry(
                    generation,
                    deviceId,
                    endpoint,
                    port,
                    ownerReservationGeneration,
                    continuesCommittedOwner));
            return new PririliaLinkIngressAdmissionLease(this, owner, generation);
        }
    }

    internal PririliaLinkIngressAdmissionSnapshot Snapshot()
    {
        lock (_gate)
        {
            // Device ids come from every entry, sorted ordinally with empty ids dropped, so an id
            // the same owner reserved twice appears twice.
            return new PririliaLinkIngressAdmissionSnapshot(
                _owners.Count,
                _owners.Values
                    .SelectMany(generations => generations.Values)
                    .Select(entry => entry.StableDeviceId)
                    .Where(id => id.Length > 0)
                    .OrderBy(id => id, StringComparer.Ordinal)
                    .ToArray(),
                _poisonReason is not null,
                _poisonReason);
        }
    }

    internal void Poison(string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
            throw new ArgumentException("A Link ingress poison reason is required.", nameof(reason));
        lock (_gate)
            _poisonReason ??= reason;
    }

    private void CommitOrThrow(Guid owner, long generation, int currentLimit)
    {
        lock (_gate)
        {
            if (currentLimit is < 1 or > 8)
                throw new PririliaLinkIngressAdmissionException(
                    "The signed Link receiving-source limit is unavailable.");
            if (_poisonReason is { } poisonReason)
                throw new PririliaLinkIngressAdmissionException(
                    $"PRIRILIA Link receiving is unavailable until restart: {poisonReason}");
            if (!_owners.TryGetValue(owner, out var generations) ||
                !generations.TryGetValue(generation, out var entry))
                throw new PririliaLinkIngressAdmissionException("The PRIRILIA Link receiving-source reservation is no longer current.");
            // Committing an entry a second time does nothing.
            if (entry.IsCommitted)
                return;

            // An owner that already holds a commitment commits further entries without using up
            // the limit.
            var committedOwnerActive = generations.Values.Any(candidate =>
                candidate.IsCommitted || candidate.ContinuesCommittedOwner);
            if (committedOwnerActive)
            {
                generations[generation] = entry with { IsCommitted = true };
                return;
            }

            var committedOwnerCount = _owners.Count(pair =>
                pair.Value.Values.Any(candidate => candidate.IsCommitted || candidate.ContinuesCommittedOwner));
            // The limit is read fresh at commit time, so if it has shrunk below the committed
            // owner count, every new owner is refused.
            var availableCommitments = currentLimit - committedOwnerCount;
            if (availableCommitments <= 0)
                throw new PririliaLinkIngressAdmissionException(
                    "The simultaneous PRIRILIA Link receiving-source limit has been reached.");
            // Only the oldest uncommitted owners, ranked by reservation generation, may take the
            // free slots. For example, with limit 3, one committed owner and uncommitted owners at
            // generations 4, 5 and 9, the owner at 9 throws even if it commits first. A refused
            // entry stays reserved.
            if (!_owners
                    .Where(pair => !pair.Value.Values.Any(candidate =>
                        candidate.IsCommitted || candidate.ContinuesCommittedOwner))
                    .OrderBy(pair => pair.Value.Values.Min(candidate =>
                        candidate.OwnerReservationGeneration))
                    .Take(availableCommitments)
                    .Any(pair => pair.Key == owner))
                throw new PririliaLinkIngressAdmissionException(
                    "The simultaneous PRIRILIA Link receiving-source limit has been reached.");
            generations[generation] = entry with { IsCommitted = true };
        }
    }

    private void Release(Guid owner, long generation)
    {
        lock (_gate)
        {
            // A poisoned license/code state remains blocked for this process. Later cleanup
            // from a sibling lease must not reopen receiving by making the registry look empty.
            if (_poisonReason is not null)
                return;
            // An unknown generation is ignored. Removing the owner's last entry frees its slot
            // against the limit.
            if (!_owners.TryGetValue(owner, out var generations) || !generations.Remove(generation))
                return;
            if (generations.Count == 0)
                _owners.Remove(owner);
        }
    }

    /// <summary>
    /// An immutable record; a commit replaces it in the map with a copy.
    /// </summary>
    private sealed record Entry(
        long Generation,
        string StableDeviceId,
        string Host,
        int Port,
        long OwnerReservationGeneration,
        bool ContinuesCommittedOwner,
        bool IsCommitted = false);

    internal sealed class PririliaLinkIngressAdmissionLease : IDisposable
    {
        private PririliaLinkIngressAdmissionRegistry? _registry;
        private readonly Guid _owner;
        private readonly long _generation;

        internal PririliaLinkIngressAdmissionLease(
            PririliaLinkIngressAdmissionRegistry registry, Guid owner, long generation)
        {
            _registry = registry;
            _owner = owner;
            _generation = generation;
        }

        internal void CommitOrThrow(int currentLimit)
        {
            // Once the lease has been disposed or retained, committing throws instead of touching
            // the registry.
            var registry = Volatile.Read(ref _registry)
                ?? throw new PririliaLinkIngressAdmissionException(
                    "The PRIRILIA Link receiving-source reservation has been released.");
            registry.CommitOrThrow(_owner, _generation, currentLimit);
        }

        public void Dispose()
        {
            // The swap makes Release run at most once, even when Dispose is called more than once
            // or from two threads.
            Interlocked.Exchange(ref _registry, null)?.Release(_owner, _generation);
        }

        // This retains its one exact source until the process actually ends.
        internal void RetainUntilProcessExit()
        {
            // The entry stays in the registry and keeps counting against the limit, later Dispose
            // calls do nothing, and CommitOrThrow throws.
            Interlocked.Exchange(ref _registry, null);
        }
    }
}

using System;
using System.Collections.Generic;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Decoder-owned ABI-v1 Program highlight snapshot.  <see cref="Reserved0"/> is
/// reserved zero.  Times are in 100ns ticks using the same clock domain supplied
/// by the decoded frame demand path.
/// </summary>
internal readonly record struct StudioProgramHighlightSnapshotV1(
    uint StructSize,
    uint AbiVersion,
    long PipelineGeneration,
    long DetectorGeneration,
    ulong Sequence,
    ulong EventToken,
    StudioProgramHighlightReason Reason,
    uint Reserved0,
    long EventMediaTimeUs,
    long EventTimestamp100ns,
    long PublishedTimestamp100ns)
{
    internal const uint CurrentAbiVersion = 1;
    internal const uint StructSizeV1 = 72;
}

internal readonly record struct StudioProgramHighlightGeneration(
    long PipelineGeneration,
    long DetectorGeneration)
{
    internal bool IsValid =>
        PipelineGeneration > 0 &&
        DetectorGeneration > 0;
}

/// <summary>
/// A normalized, non-mutating event already in the UI-normalized decoded-frame
/// domain.  The ledger stores and compares only these primitives.
/// </summary>
internal readonly record struct StudioProgramHighlightAcceptedEvent(
    StudioProgramHighlightGeneration Generation,
    ulong Sequence,
    ulong EventToken,
    StudioProgramHighlightReason Reason,
    long EventMediaTimeUs,
    long EventTimestamp100ns,
    long PublishedTimestamp100ns);

/// <summary>
/// Cooldown and rolling-hour quota state for Program highlight admission.
/// All state is guarded by a single lock and has no I/O or callbacks.
/// </summary>
internal sealed class StudioProgramHighlightSafetyLedger
{
    private static readonly long RollingHour100ns = TimeSpan.FromHours(1).Ticks;
    private readonly object _gate = new();
    private readonly Queue<long> _admissions100ns = new();
    private StudioProgramHighlightSafetyConfiguration _configuration;
    private StudioProgramHighlightGeneration _generation;
    private StudioProgramHighlightPendingToken? _pending;
    private StudioProgramHighlightPendingToken? _admitted;
    private long _bindingEpoch;
    private ulong _nextPendingSequence;
    private ulong _lastScheduledEventSequence;
    private long _lastAdmission100ns;
    private bool _hasLastAdmission;
    private long _lastObserved100ns;
    private bool _hasObservedTimestamp;

    internal StudioProgramHighlightSafetyLedger(
        StudioProgramHighlightSafetyConfiguration? configuration = null)
    {
        _configuration = configuration ?? StudioProgramHighlightSafetyConfiguration.Default;
        _configuration.Validate();
    }

    internal StudioProgramHighlightSafetyConfiguration Configuration
    {
        get
        {
            lock (_gate) return _configuration;
        }
    }

    internal bool HasPending
    {
        get
        {
            // Counts an admitted but not yet cancelled reservation as still outstanding.
            lock (_gate) return _pending is not null || _admitted is not null;
        }
    }

    internal void Configure(StudioProgramHighlightSafetyConfiguration configuration)
    {
        configuration.Validate();
        // The new configuration is validated outside the lock, so an invalid configuration never
        // replaces the current one. A lower quota takes effect at the next check, and existing
        // admissions are not removed.
        lock (_gate) _configuration = configuration;
    }

    /// <summary>
    /// Bind the current immutable stream/detector identity. Both values are
    /// required; a zero (or other non-authoritative) half prevents binding.
    /// Rebinding an identical non-zero identity is idempotent and retains state.
    /// A real identity change closes the old binding epoch and clears pending
    /// safety metadata, so delayed work from the previous stream cannot commit.
    /// Returns true only when the identity actually changed.
    /// </summary>
    internal bool BindGeneration(StudioProgramHighlightGeneration generation)
    {
        if (!generation.IsValid) throw new ArgumentOutOfRangeException(nameof(generation));
        lock (_gate)
        {
            if (_generation == generation) return false;
            // The epoch is checked before it is incremented, so it can never overflow. Tokens from
            // before the change then fail the epoch match even if their generation values come
            // back later.
            if (_bindingEpoch == long.MaxValue)
                throw new InvalidOperationException("Program highlight binding epoch exhausted.");
            _generation = generation;
            _bindingEpoch++;
            _pending = null;
            _admitted = null;
            // Each new identity restarts its own event sequence numbering. Cooldown and hourly
            // quota history are kept across identities.
            _lastScheduledEventSequence = 0;
            return true;
        }
    }

    /// <summary>
    /// Remove the authoritative identity and invalidate every in-flight token.
    /// Used when a Program stream closes so suppressed work from that stream
    /// cannot mutate state for a later stream.
    /// </summary>
    internal void InvalidateGeneration()
    {
        lock (_gate)
        {
            if (_bindingEpoch == long.MaxValue)
                throw new InvalidOperationException("Program highlight binding epoch exhausted.");
            // The epoch is bumped even if no identity is bound, which invalidates every token
            // already issued.
            _bindingEpoch++;
            _generation = default;
            _pending = null;
            _admitted = null;
            _lastScheduledEventSequence = 0;
        }
    }

    /// <summary>
    /// Schedule an event authored for the exact current generation. Equal
    /// normalized generation values are the only generation match predicate;
    /// the caller may not reinterpret raw queue timestamps with a different
    /// scale. Admission is resolved later at the UI commit boundary.
    /// </summary>
    internal bool TryBegin(in StudioProgramHighlightAcceptedEvent candidate,
        long now100ns, out StudioProgramHighlightPendingToken pending)
    {
        pending = default;
        lock (_gate)
        {
            // Rejects events for another identity, sequences that are zero or not rising, zero
            // tokens, and event times in the future or before zero. It also rejects any event
            // while a reservation or admission is held, so at most one runs at a time. The
            // timestamp observation is last, so a rejected candidate does not move the clock
            // high-water mark.
            if (!_generation.IsValid || candidate.Generation != _generation ||
                candidate.Sequence == 0 || candidate.Sequence <= _lastScheduledEventSequence ||
                candidate.EventToken == 0 || candidate.EventTimestamp100ns < 0 ||
                candidate.EventTimestamp100ns > now100ns || _pending is not null ||
                _admitted is not null ||
                !TryObserveTimestampLocked(now100ns))
            {
                return false;
            }
            PruneRollingHourLocked(now100ns);
            if (!CanAdmitLocked(now100ns)) return false;
            // Refusing at the maximum keeps the token counter from wrapping back to an
            // already-issued value.
            if (_nextPendingSequence == ulong.MaxValue) return false;
            pending = new StudioProgramHighlightPendingToken(
                _bindingEpoch,
                _generation.PipelineGeneration,
                _generation.DetectorGeneration,
                candidate.Sequence,
                candidate.EventToken,
                ++_nextPendingSequence);
            _pending = pending;
            // Recorded only on success, so a rejected event with a higher sequence does not block
            // a later valid one.
            _lastScheduledEventSequence = candidate.Sequence;
            return true;
        }
    }

    /// <summary>
    /// Atomically re-check an exact current pending capability and commit one
    /// cooldown+quota slot. This is the only method that commits an admission.
    /// </summary>
    internal bool TryAdmit(StudioProgramHighlightPendingToken pending, long now100ns)
    {
        lock (_gate)
        {
            // Any token from an earlier binding epoch or identity fails here, because the epoch,
            // generation and exact token must all match.
            if (!OwnsPendingLocked(pending)) return false;
            // A clock regression or a lost quota drops the reservation, so the caller must begin
            // again instead of retrying the same token.
            if (!TryObserveTimestampLocked(now100ns))
            {
                _pending = null;
                return false;
            }
            PruneRollingHourLocked(now100ns);
            if (!CanAdmitLocked(now100ns))
            {
                _pending = null;
                return false;
            }
            // Committing the slot here and at no other point keeps the queue count equal to real
            // admissions in the last hour.
            _admissions100ns.Enqueue(now100ns);
            _lastAdmission100ns = now100ns;
            _hasLastAdmission = true;
            // The admission stays held until it is cancelled or the identity changes. TryBegin
            // refuses new work until then.
            _admitted = pending;
            _pending = null;
            return true;
        }
    }

    /// <summary>
    /// Exact, idempotent cancellation. Only the current token's owner may cancel;
    /// a stale token cannot clear a replacement capability.
    /// </summary>
    internal bool Cancel(StudioProgramHighlightPendingToken pending)
    {
        lock (_gate)
        {
            // A token cannot be both pending and admitted at once, so this order only decides
            // which slot gets cleared.
            if (OwnsPendingLocked(pending))
            {
                _pending = null;
                return true;
            }
            if (OwnsAdmittedLocked(pending))
            {
                _admitted = null;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Final same-thread commit predicate for callback/timer bodies.
    /// </summary>
    internal bool IsCurrent(StudioProgramHighlightPendingToken pending)
    {
        lock (_gate) return OwnsPendingLocked(pending);
    }

    /// <summary>
    /// Identity-only confirmation for scheduler ownership/release paths. An
    /// already-admitted reservation remains current even after the source state
    /// has moved to notifying, but it deliberately does not re-check quota and
    /// therefore cannot be used to authorize a commit or resource mutation.
    /// </summary>
    internal bool IsBindingCurrent(StudioProgramHighlightPendingToken token)
    {
        lock (_gate) return OwnsPendingLocked(token) || OwnsAdmittedLocked(token);
    }

    /// <summary>
    /// Atomically confirm that an authorized admitted reservation still has
    /// unexpired cooldown and rolling-hour quota capacity before a terminal
    /// publish. The admitted reservation remains current after it has used its
    /// slot, but it cannot start an additional reservation or publish beyond a
    /// reduced/clock-regressed quota; this no-mutation check stops both cases.
    /// </summary>
    internal bool IsAdmissionCurrent(StudioProgramHighlightPendingToken token, long now100ns)
    {
        lock (_gate)
        {
            bool pending = OwnsPendingLocked(token);
            bool admitted = OwnsAdmittedLocked(token);
            if (!pending && !admitted) return false;
            if (!TryObserveTimestampLocked(now100ns)) return false;
            PruneRollingHourLocked(now100ns);
            // An admitted token has already enqueued its own slot, so it may sit at the quota
            // (Count <= quota) but not above it. A pending token still needs a free slot, so it
            // takes the strict CanAdmitLocked check, cooldown included.
            return admitted
                ? !_configuration.HourlyQuotaEnabled ||
                  _admissions100ns.Count <= _configuration.HourlyQuota
                : CanAdmitLocked(now100ns);
        }
    }

    private bool OwnsPendingLocked(StudioProgramHighlightPendingToken pending)
    {
        return pending.IsValid && _pending is { } current && current == pending &&
            pending.BindingEpoch == _bindingEpoch &&
            pending.PipelineGeneration == _generation.PipelineGeneration &&
            pending.DetectorGeneration == _generation.DetectorGeneration;
    }

    private bool OwnsAdmittedLocked(StudioProgramHighlightPendingToken admitted)
    {
        return admitted.IsValid && _admitted is { } current && current == admitted &&
            admitted.BindingEpoch == _bindingEpoch &&
            admitted.PipelineGeneration == _generation.PipelineGeneration &&
            admitted.DetectorGeneration == _generation.DetectorGeneration;
    }

    private bool TryObserveTimestampLocked(long now100ns)
    {
        // Rejects negative times and any time earlier than the latest one seen, so a clock running
        // backwards cannot pass the cooldown or prune quota entries early. Equal times are
        // accepted, and the high-water mark only moves forward.
        if (now100ns < 0 || (_hasObservedTimestamp && now100ns < _lastObserved100ns)) return false;
        _lastObserved100ns = now100ns;
        _hasObservedTimestamp = true;
        return true;
    }

    private bool CanAdmitLocked(long now100ns)
    {
        // Cooldown is measured from the last committed admission, not from the last reservation.
        // For example, with a 30 s cooldown (300,000,000 ticks), an admission at tick 0 blocks
        // until tick 300,000,000.
        return (!_hasLastAdmission ||
                now100ns - _lastAdmission100ns >= _configuration.Cooldown.Ticks) &&
            (!_configuration.HourlyQuotaEnabled ||
             _admissions100ns.Count < _configuration.HourlyQuota);
    }

    /// <summary>
    /// Drops admissions at or older than exactly one hour before now, so an admission made at t
    /// expires at t + 1h, when its quota slot frees. Before the clock has run a full hour nothing
    /// can be old enough, and the early return keeps the cutoff from going negative.
    /// </summary>
    private void PruneRollingHourLocked(long now100ns)
    {
        if (now100ns < RollingHour100ns) return;
        long cutoff = now100ns - RollingHour100ns;
        while (_admissions100ns.TryPeek(out long admitted) && admitted <= cutoff)
            _admissions100ns.Dequeue();
    }
}

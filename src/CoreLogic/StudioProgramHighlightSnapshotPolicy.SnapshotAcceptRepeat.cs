namespace SelvoNor.CoreLogic;

/// <summary>
/// Accepts one coherent generation at a time and only strictly monotonic
/// publications from it. Run invalidation must erase both fields and the last
/// accepted sequence so the next generation can start from sequence 1.
/// </summary>
internal sealed class StudioProgramHighlightSnapshotPolicy
{
    private readonly object _gate = new object();
    /// <summary>
    /// The default generation is invalid, so after Invalidate every snapshot is rejected until a
    /// new bind.
    /// </summary>
    private StudioProgramHighlightGeneration _expectedGeneration;
    private ulong _lastAcceptedSequence;

    internal StudioProgramHighlightGeneration ExpectedGeneration
    {
        get
        {
            lock (_gate) return _expectedGeneration;
        }
    }

    internal ulong LastAcceptedSequence
    {
        get
        {
            lock (_gate) return _lastAcceptedSequence;
        }
    }

    /// <summary>Atomically replaces generation and last-accepted state as a pair.</summary>
    internal bool BindExpectedGeneration(StudioProgramHighlightGeneration generation)
    {
        if (!generation.IsValid) throw new ArgumentOutOfRangeException(nameof(generation));
        lock (_gate)
        {
            // Rebinding the current generation returns false and keeps its last sequence, so an
            // old sequence cannot be accepted again.
            if (_expectedGeneration == generation) return false;
            _expectedGeneration = generation;
            _lastAcceptedSequence = 0;
            return true;
        }
    }

    internal void Invalidate()
    {
        lock (_gate)
        {
            _expectedGeneration = default;
            _lastAcceptedSequence = 0;
        }
    }

    /// <summary>
    /// Validates ABI, final reason, per-generation sequence and freshness
    /// against the given TTL.
    /// </summary>
    internal bool TryAccept(
        in StudioProgramHighlightSnapshotV1 snapshot,
        long now100ns,
        long ttl100ns,
        out StudioProgramHighlightAcceptedEvent accepted)
    {
        accepted = default;
        // A non-positive TTL or negative clock rejects everything before touching state.
        if (now100ns < 0 || ttl100ns <= 0) return false;
        lock (_gate)
        {
            var generation = new StudioProgramHighlightGeneration(
                snapshot.PipelineGeneration,
                snapshot.DetectorGeneration);
            // Snapshots from any other pipeline or detector generation are dropped without
            // changing the accepted sequence.
            if (!_expectedGeneration.IsValid || generation != _expectedGeneration)
                return false;
            // The layout check expects a 72-byte version 1 struct with its reserved field zeroed.
            if (snapshot.StructSize != 72 ||
                snapshot.AbiVersion != 1 ||
                snapshot.Reserved0 != 0)
                return false;
            // Equality is a replay of the same event, so it is rejected with
            // stale values rather than treated as a second clip action.
            if (snapshot.Sequence == 0 || snapshot.Sequence <= _lastAcceptedSequence ||
                snapshot.EventToken == 0 ||
                snapshot.Reason == default ||
                !Enum.IsDefined(snapshot.Reason) ||
                snapshot.EventMediaTimeUs < 0 ||
                snapshot.EventTimestamp100ns < 0 ||
                snapshot.PublishedTimestamp100ns < snapshot.EventTimestamp100ns ||
                !IsFresh(snapshot.EventTimestamp100ns, now100ns, ttl100ns) ||
                !IsFresh(snapshot.PublishedTimestamp100ns, now100ns, ttl100ns))
                return false;

            // Only a fully validated snapshot advances the sequence, so a rejected one leaves
            // later sequences acceptable.
            _lastAcceptedSequence = snapshot.Sequence;
            accepted = new StudioProgramHighlightAcceptedEvent(
                generation,
                snapshot.Sequence,
                snapshot.EventToken,
                snapshot.Reason,
                snapshot.EventMediaTimeUs,
                snapshot.EventTimestamp100ns,
                snapshot.PublishedTimestamp100ns);
            return true;
        }
    }

    private static bool IsFresh(long timestamp100ns, long now100ns, long ttl100ns) =>
        timestamp100ns <= now100ns && now100ns - timestamp100ns <= ttl100ns;
}

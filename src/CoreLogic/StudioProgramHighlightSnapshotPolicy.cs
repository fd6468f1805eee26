/*
 * Gates incoming highlight snapshots so that only ones from the bound pipeline and detector
 * generation, with a sequence above the last accepted one and fresh timestamps, become accepted
 * events. BindExpectedGeneration sets the generation and restarts the sequence count, Invalidate
 * resets both, and TryAccept checks each snapshot against them. One lock guards both fields, so
 * these calls never interleave.
 */
namespace SelvoNor.CoreLogic;

internal sealed class StudioProgramHighlightSnapshotPolicy
{
    private readonly object _gate = new();
    private StudioProgramHighlightGeneration _expectedGeneration;
    /// <summary>
    /// Highest sequence accepted under the current generation; zero means none yet.
    /// </summary>
    private ulong _lastAcceptedSequence;

    internal StudioProgramHighlightGeneration ExpectedGeneration
    {
        get { lock (_gate) return _expectedGeneration; }
    }

    internal ulong LastAcceptedSequence
    {
        get { lock (_gate) return _lastAcceptedSequence; }
    }

    internal bool BindExpectedGeneration(StudioProgramHighlightGeneration generation)
    {
        if (!generation.IsValid) throw new ArgumentOutOfRangeException(nameof(generation));
        lock (_gate)
        {
            // Rebinding the same generation returns false and keeps the watermark, so already
            // accepted sequences stay rejected.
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

    internal bool TryAccept(
        in StudioProgramHighlightSnapshotV1 snapshot,
        long now100ns,
        long ttl100ns,
        out StudioProgramHighlightAcceptedEvent accepted)
    {
        accepted = default;
        if (now100ns < 0 || ttl100ns <= 0) return false;
        lock (_gate)
        {
            var generation = new StudioProgramHighlightGeneration(
                snapshot.PipelineGeneration,
                snapshot.DetectorGeneration);
            // Any failed check rejects the snapshot with no state change; the strict comparison on
            // Sequence drops duplicates and out-of-order deliveries.
            if (!_expectedGeneration.IsValid ||
                generation != _expectedGeneration ||
                snapshot.StructSize != 72u ||
                snapshot.AbiVersion != 1u ||
                snapshot.Reserved0 != 0 ||
                snapshot.Sequence == 0 ||
                snapshot.Sequence <= _lastAcceptedSequence ||
                snapshot.EventToken == 0 ||
                snapshot.Reason == StudioProgramHighlightReason.None ||
                !Enum.IsDefined(snapshot.Reason) ||
                snapshot.EventMediaTimeUs < 0 ||
                snapshot.EventTimestamp100ns < 0 ||
                snapshot.PublishedTimestamp100ns < snapshot.EventTimestamp100ns ||
                !IsFresh(snapshot.EventTimestamp100ns, now100ns, ttl100ns) ||
                !IsFresh(snapshot.PublishedTimestamp100ns, now100ns, ttl100ns))
                return false;
            // The watermark moves only after every check passed.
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

    /// <summary>
    /// With now 1000 and ttl 300, a timestamp of 700 passes, 699 is too old and 1001 fails as being
    /// in the future.
    /// </summary>
    private static bool IsFresh(long timestamp100ns, long now100ns, long ttl100ns) =>
        timestamp100ns <= now100ns && now100ns - timestamp100ns <= ttl100ns;
}

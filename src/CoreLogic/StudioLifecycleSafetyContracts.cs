/*
 * Tracks, for each of four output slots, which session start is current and the terminal state it
 * ended in, using compare-and-swap on immutable slot records instead of locks. Begin issues a
 * token stamped with the session generation and a sequence number. Complete records a terminal
 * state only while that token is still the slot's latest. Snapshot reads the four stored
 * terminals. The file also holds a primary-selection decision and validated highlight
 * configuration and pending-token records.
 */
using System;
using System.Threading;

namespace SelvoNor.CoreLogic;

internal readonly record struct StudioOutputLifetimeTerminal(
    StudioOutputTerminalState State,
    long SessionGeneration,
    long Sequence);

internal readonly record struct StudioOutputLifetimeSnapshot(
    StudioOutputLifetimeTerminal? Recording,
    StudioOutputLifetimeTerminal? Live,
    StudioOutputLifetimeTerminal? Replay,
    StudioOutputLifetimeTerminal? VirtualCamera);

internal sealed class StudioOutputLifetimeTerminalStore
{
    /// <summary>
    /// Immutable, so one compare-and-swap replaces generation, sequence and terminal together.
    /// Terminal may still belong to an earlier token, because Begin carries it over.
    /// </summary>
    private sealed record SlotState(
        long LatestSessionGeneration,
        long LatestSequence,
        StudioOutputLifetimeTerminal? Terminal);

    /// <summary>
    /// Shared by all four slots, so sequences are unique across slots and only increase within one.
    /// </summary>
    private long _nextSequence;
    private SlotState _recording = new(0, 0, null);
    private SlotState _live = new(0, 0, null);
    private SlotState _replay = new(0, 0, null);
    private SlotState _virtualCamera = new(0, 0, null);

    internal StudioOutputLifetimeToken Begin(
        StudioOutputLifetimeSlot slot,
        long sessionGeneration)
    {
        if (sessionGeneration <= 0 ||
            !Enum.IsDefined(typeof(StudioOutputLifetimeSlot), slot))
        {
            return default;
        }

        var sequence = Interlocked.Increment(ref _nextSequence);
        // A counter that has wrapped to zero or below yields the default token rather than one
        // that would compare as older.
        if (sequence <= 0)
        {
            return default;
        }

        ref var reference = ref Slot(slot);
        while (true)
        {
            var current = Volatile.Read(ref reference);
            // A start is accepted only if it is newer than the latest one. If latest is generation
            // 3 with sequence 10, Begin with generation 2 fails, while generation 3 with sequence
            // 11 succeeds.
            if (sessionGeneration < current.LatestSessionGeneration ||
                (sessionGeneration == current.LatestSessionGeneration &&
                 sequence <= current.LatestSequence))
            {
                return default;
            }

            // Keeps the previous terminal, so Snapshot still reports the last finished session
            // until this new token completes.
            var candidate = new SlotState(
                sessionGeneration,
                sequence,
                current.Terminal);
            var observed = Interlocked.CompareExchange(
                ref reference,
                candidate,
                current);
            // If another thread swapped the slot first, the loop re-reads it and repeats the
            // ordering check against the new state.
            if (ReferenceEquals(observed, current))
            {
                return new StudioOutputLifetimeToken(
                    slot,
                    sessionGeneration,
                    sequence);
            }
        }
    }

    internal bool Complete(
        StudioOutputLifetimeToken token,
        StudioOutputTerminalState state)
    {
        if (!token.IsValid || !IsAllowed(token.Slot, state))
        {
            return false;
        }

        ref var reference = ref Slot(token.Slot);
        while (true)
        {
            var current = Volatile.Read(ref reference);
            // Any later Begin on the slot supersedes this token, so completing a stale token fails
            // without touching the stored terminal.
            if (current.LatestSessionGeneration != token.SessionGeneration ||
                current.LatestSequence != token.Sequence)
            {
                return false;
            }

            // The first terminal recorded for a token wins. Repeating the same state returns true,
            // and a different state returns false without overwriting it.
            if (current.Terminal is { } currentTerminal &&
                currentTerminal.SessionGeneration == token.SessionGeneration &&
                currentTerminal.Sequence == token.Sequence)
            {
                return currentTerminal.State == state;
            }

            var terminal = new StudioOutputLifetimeTerminal(
                state,
                token.SessionGeneration,
                token.Sequence);
            var candidate = current with { Terminal = terminal };
            var observed = Interlocked.CompareExchange(
                ref reference,
                candidate,
                current);
            if (ReferenceEquals(observed, current))
            {
                return true;
            }
        }
    }

    internal StudioOutputLifetimeSnapshot Snapshot()
    {
        return new StudioOutputLifetimeSnapshot(
            Volatile.Read(ref _recording).Terminal,
            Volatile.Read(ref _live).Terminal,
            Volatile.Read(ref _replay).Terminal,
            Volatile.Read(ref _virtualCamera).Terminal);
    }

    /// <summary>
    /// Limits which terminal states each slot may end in. For example, Replay rejects Detached and
    /// Live rejects BudgetExceeded, so Complete returns false for those.
    /// </summary>
    private static bool IsAllowed(
        StudioOutputLifetimeSlot slot,
        StudioOutputTerminalState state)
    {
        return slot switch
        {
            StudioOutputLifetimeSlot.Recording => state is
                StudioOutputTerminalState.Detached or
                StudioOutputTerminalState.BudgetExceeded or
                StudioOutputTerminalState.Faulted,
            StudioOutputLifetimeSlot.Live or
            StudioOutputLifetimeSlot.VirtualCamera => state is
                StudioOutputTerminalState.Detached or
                StudioOutputTerminalState.Faulted,
            StudioOutputLifetimeSlot.Replay => state is
                StudioOutputTerminalState.BudgetExceeded or
                StudioOutputTerminalState.Faulted,
            _ => false
        };
    }

    /// <summary>
    /// Returns a reference to the field itself, so the compare-and-swap in Begin and Complete acts
    /// on the stored slot. Begin checks that the slot is defined before reaching this throw.
    /// </summary>
    private ref SlotState Slot(StudioOutputLifetimeSlot slot)
    {
        switch (slot)
        {
            case StudioOutputLifetimeSlot.Recording:
                return ref _recording;
            case StudioOutputLifetimeSlot.Live:
                return ref _live;
            case StudioOutputLifetimeSlot.Replay:
                return ref _replay;
            case StudioOutputLifetimeSlot.VirtualCamera:
                return ref _virtualCamera;
            default:
                throw new ArgumentOutOfRangeException(nameof(slot));
        }
    }
}

internal static class StudioPrimarySelectionPolicy
{
    internal static StudioPrimarySelectionDecision Decide(
        bool operationCompleted,
        bool captureActive,
        bool liveOwnerMatchesTarget,
        bool hasOutputOwner)
    {
        // Reuse needs all three flags. Otherwise an existing output owner causes rejection, and
        // without an owner a switch is requested, even if the operation completed.
        if (operationCompleted && captureActive && liveOwnerMatchesTarget)
        {
            return StudioPrimarySelectionDecision.ReuseLiveOwner;
        }

        return hasOutputOwner
            ? StudioPrimarySelectionDecision.RejectOutputOwner
            : StudioPrimarySelectionDecision.RequestSwitch;
    }
}

internal readonly record struct StudioProgramHighlightSafetyConfiguration(
    TimeSpan Cooldown,
    bool HourlyQuotaEnabled,
    int HourlyQuota)
{
    internal static StudioProgramHighlightSafetyConfiguration Default =>
        new(TimeSpan.FromSeconds(60), true, 20);

    internal void Validate()
    {
        if (Cooldown < TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(Cooldown));
        }

        // A quota of zero is accepted only while the hourly quota is disabled. Default passes with
        // a 60-second cooldown and a quota of 20.
        if (HourlyQuota < 0 ||
            (HourlyQuotaEnabled && HourlyQuota == 0))
        {
            throw new ArgumentOutOfRangeException(nameof(HourlyQuota));
        }
    }
}

internal readonly record struct StudioProgramHighlightPendingToken(
    long BindingEpoch,
    long PipelineGeneration,
    long DetectorGeneration,
    ulong EventSequence,
    ulong EventToken,
    ulong PendingSequence)
{
    /// <summary>
    /// A default token has every field zero, so it is never valid.
    /// </summary>
    internal bool IsValid =>
        BindingEpoch > 0 &&
        PipelineGeneration > 0 &&
        DetectorGeneration > 0 &&
        EventSequence > 0 &&
        EventToken > 0 &&
        PendingSequence != 0;
}

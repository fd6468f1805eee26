using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

public sealed class PririliaLinkHandshakeRateLimiter
{
    public const int MaximumFailuresPerAddress = 6;
    public const int MaximumGlobalFailures = 30;
    public static readonly TimeSpan FailureWindow = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan AddressBlockDuration = TimeSpan.FromMinutes(1);

    private readonly object _gate = new();
    private readonly Dictionary<string, Queue<DateTimeOffset>> _addressFailures = new();
    private readonly Dictionary<string, DateTimeOffset> _blockedUntil = new();
    private readonly Queue<DateTimeOffset> _globalFailures = new();
    private DateTimeOffset _nextFullPrune = DateTimeOffset.MinValue;

    public bool MayAttempt(string sourceAddress, DateTimeOffset now)
    {
        lock (_gate)
        {
            PruneAll(now);
            Prune(_globalFailures, now);
            // Once 30 failures from all sources fall within 30 seconds, every address is refused,
            // including ones never seen failing.
            if (_globalFailures.Count >= MaximumGlobalFailures)
                return false;
            // A blocked address is rejected before its failure history is
            // consulted. Expiry removes both the sole deadline and any stale
            // queue, so there is no secondary indefinite block.
            if (_blockedUntil.TryGetValue(sourceAddress, out var until))
            {
                if (until > now)
                    return false;
                _blockedUntil.Remove(sourceAddress);
            }
            if (!_addressFailures.TryGetValue(sourceAddress, out var failures))
                return true;
            Prune(failures, now);
            if (failures.Count == 0)
                _addressFailures.Remove(sourceAddress);
            return true;
        }
    }

    public void RecordFailure(string sourceAddress, DateTimeOffset now)
    {
        lock (_gate)
        {
            PruneAll(now);
            Prune(_globalFailures, now);
            _globalFailures.Enqueue(now);
            if (!_addressFailures.TryGetValue(sourceAddress, out var failures))
            {
                failures = new Queue<DateTimeOffset>();
                _addressFailures[sourceAddress] = failures;
            }
            Prune(failures, now);
            failures.Enqueue(now);
            // The sixth failure inside 30 seconds blocks the address for one minute from that
            // failure.
            if (failures.Count >= MaximumFailuresPerAddress)
                _blockedUntil[sourceAddress] = now + AddressBlockDuration;
        }
    }

    // A valid credential/link must not inherit a failed attempt's address
    // block or its retained failure count.
    public void RecordSuccess(string sourceAddress)
    {
        lock (_gate)
        {
            // Only per-address state is cleared; the failure still counts toward the global limit
            // until it ages out.
            _addressFailures.Remove(sourceAddress);
            _blockedUntil.Remove(sourceAddress);
        }
    }

    // Clears all containers and the sweep timer atomically.
    public void Reset()
    {
        lock (_gate)
        {
            _addressFailures.Clear();
            _blockedUntil.Clear();
            _globalFailures.Clear();
            _nextFullPrune = DateTimeOffset.MinValue;
        }
    }

    // O(total retained state) sweeps are rate-limited to once per
    // FailureWindow. Ordinary admission between sweeps is a dictionary lookup
    // plus bounded local-queue pruning, avoiding an O(attacker-address-count)
    // scan for every attempt.
    private void PruneAll(DateTimeOffset now)
    {
        if (now < _nextFullPrune)
            return;

        foreach (var key in _addressFailures.Keys.ToArray())
        {
            var failures = _addressFailures[key];
            Prune(failures, now);
            if (failures.Count == 0)
                _addressFailures.Remove(key);
        }
        foreach (var key in _blockedUntil.Where(item => item.Value <= now).Select(item => item.Key).ToArray())
        {
            _blockedUntil.Remove(key);
        }
        // Full sweeps run at most once per FailureWindow; between them stale entries are pruned
        // only when their address is looked up.
        _nextFullPrune = now.Add(FailureWindow);
    }

    private static void Prune(Queue<DateTimeOffset> failures, DateTimeOffset now)
    {
        var cutoff = now - FailureWindow;
        // Queues are in enqueue order, so pruning stops at the first entry newer than 30 seconds;
        // one exactly at the cutoff is dropped.
        while (failures.TryPeek(out var oldest) && oldest <= cutoff)
            failures.Dequeue();
    }
}

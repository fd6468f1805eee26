/*
 * Limits handshake attempts by counting failures in a sliding 30 second window, per source address
 * and across all addresses. Callers ask MayAttempt before a handshake and report the outcome with
 * RecordFailure or RecordSuccess. A single lock guards the shared dictionaries and queue. Stale
 * entries are pruned lazily on each call, plus a full sweep at most once per window.
 */
namespace SelvoNor.CoreLogic;

internal sealed class PririliaLinkIngressAdmissionException(string message) : InvalidOperationException(message);
internal readonly record struct PririliaLinkIngressAdmissionSnapshot(int Used,
    IReadOnlyList<string> StableDeviceIds, bool IsPoisoned, string PoisonReason);

public sealed class PririliaLinkHandshakeRateLimiter
{
    /// <summary>
    /// Failures older than this no longer count toward either limit.
    /// </summary>
    public static readonly TimeSpan FailureWindow = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan AddressBlockDuration = TimeSpan.FromMinutes(1);
    public const int MaximumFailuresPerAddress = 6;
    public const int MaximumGlobalFailures = 30;

    private readonly object _gate = new();
    private readonly Dictionary<string, Queue<DateTimeOffset>> _addressFailures = new();
    private readonly Dictionary<string, DateTimeOffset> _blockedUntil = new();
    private readonly Queue<DateTimeOffset> _globalFailures = new();
    /// <summary>
    /// MinValue makes the first call perform a full sweep.
    /// </summary>
    private DateTimeOffset _nextFullPrune = DateTimeOffset.MinValue;

    public bool MayAttempt(string sourceAddress, DateTimeOffset now)
    {
        lock (_gate)
        {
            PruneAll(now);
            Prune(_globalFailures, now);
            // Thirty failures from any mix of addresses within the window refuse every address
            // until enough of them age out.
            if (_globalFailures.Count >= MaximumGlobalFailures) return false;
            if (_blockedUntil.TryGetValue(sourceAddress, out var until))
            {
                if (until > now) return false;
                // An expired block is cleared here, so the address starts over with whatever
                // failures remain in the window.
                _blockedUntil.Remove(sourceAddress);
            }
            if (!_addressFailures.TryGetValue(sourceAddress, out var failures)) return true;
            Prune(failures, now);
            // Empty queues are removed so addresses that stop failing do not accumulate.
            if (failures.Count == 0) _addressFailures.Remove(sourceAddress);
            return true;
        }
    }

    public void RecordFailure(string sourceAddress, DateTimeOffset now)
    {
        lock (_gate)
        {
            PruneAll(now);
            Prune(_globalFailures, now);
            // Counted globally before the per-address check, and RecordSuccess never removes
            // global entries.
            _globalFailures.Enqueue(now);
            if (!_addressFailures.TryGetValue(sourceAddress, out var failures))
            {
                failures = new Queue<DateTimeOffset>();
                _addressFailures[sourceAddress] = failures;
            }
            Prune(failures, now);
            failures.Enqueue(now);
            // With failures at 0, 2, 4, 6, 8 and 10 seconds, the sixth sets a block until 70
            // seconds.
            if (failures.Count >= MaximumFailuresPerAddress)
                _blockedUntil[sourceAddress] = now + AddressBlockDuration;
        }
    }

    public void RecordSuccess(string sourceAddress)
    {
        lock (_gate)
        {
            // A success forgives that address entirely, including an active block.
            _addressFailures.Remove(sourceAddress);
            _blockedUntil.Remove(sourceAddress);
        }
    }
    /// <summary>Clears all recorded failures and blocks.</summary>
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

    private void PruneAll(DateTimeOffset now)
    {
        // A full sweep runs at most once per failure window.
        if (now < _nextFullPrune) return;
        // Keys are copied so entries can be removed during the loop.
        foreach (var address in _addressFailures.Keys.ToArray())
        {
            var failures = _addressFailures[address];
            Prune(failures, now);
            if (failures.Count == 0) _addressFailures.Remove(address);
        }
        foreach (var address in _blockedUntil.Where(item => item.Value <= now).Select(item => item.Key).ToArray())
            _blockedUntil.Remove(address);
        _nextFullPrune = now.Add(FailureWindow);
    }
    private static void Prune(Queue<DateTimeOffset> failures, DateTimeOffset now)
    {
        var cutoff = now - FailureWindow;
        while (failures.TryPeek(out var recorded) && recorded <= cutoff) failures.Dequeue();
    }
}

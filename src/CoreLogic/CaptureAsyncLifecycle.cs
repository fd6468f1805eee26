/*
 * Allows at most one recovery attempt and at most one fallback claim per generation, with all
 * state guarded by a single lock. Each lease records the generation it was issued in. Reset bumps
 * the generation, so leases from earlier cycles can no longer clear the in-flight flag or claim
 * the fallback.
 */
namespace SelvoNor.CoreLogic;

internal readonly record struct RecoveryLease(int Generation);

internal readonly record struct RecoveryStart(RecoveryStartResult Result, RecoveryLease Lease);

internal sealed class BoundedRecoveryGate
{
    private readonly object _sync = new();
    private int _generation;
    private bool _inFlight;
    private bool _attempted;
    private bool _fallbackClaimed;

    internal RecoveryStart TryBegin()
    {
        lock (_sync)
        {
            var lease = new RecoveryLease(_generation);
            // Refused starts still return a lease for the current generation, and that lease can
            // still claim the fallback.
            if (_inFlight) return new RecoveryStart(RecoveryStartResult.InFlight, lease);
            if (_attempted) return new RecoveryStart(RecoveryStartResult.Exhausted, lease);
            _inFlight = true;
            _attempted = true;
            return new RecoveryStart(RecoveryStartResult.Started, lease);
        }
    }

    internal void Complete(RecoveryLease lease)
    {
        lock (_sync)
        {
            if (lease.Generation == _generation) _inFlight = false;
        }
    }

    internal bool TryClaimFallback(RecoveryLease lease)
    {
        lock (_sync)
        {
            if (lease.Generation != _generation || _fallbackClaimed) return false;
            _fallbackClaimed = true;
            return true;
        }
    }

    internal void Reset()
    {
        lock (_sync)
        {
            _generation++;
            _fallbackClaimed = false;
            _attempted = false;
            _inFlight = false;
        }
    }
}

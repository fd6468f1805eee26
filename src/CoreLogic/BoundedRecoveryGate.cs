/*
 * Gates recovery so that each generation starts at most one attempt and grants at most one
 * fallback claim. Callers keep the lease from TryBegin and pass it to Complete or
 * TryClaimFallback, and Reset opens a new generation.
 */
namespace SelvoNor.CoreLogic;

internal readonly record struct RecoveryStart(
    RecoveryStartResult Result,
    RecoveryLease Lease);

/// <summary>Admits at most one recovery action per explicit generation.</summary>
internal sealed class BoundedRecoveryGate {
	readonly object _sync = new();
	int _generation;
	bool _inFlight;
	bool _attempted;
	bool _fallbackClaimed;

	internal RecoveryStart TryBegin() {
		lock (_sync) {
			var lease = new RecoveryLease(_generation);
			if (_inFlight) return new(RecoveryStartResult.InFlight, lease);
			if (_attempted) return new(RecoveryStartResult.Exhausted, lease);
			_inFlight = true;
			_attempted = true;
			return new(RecoveryStartResult.Started, lease);
		}
	}

	internal void Complete(RecoveryLease lease) {
		lock (_sync) {
			if (lease.Generation == _generation) _inFlight = false;
		}
	}

	internal bool TryClaimFallback(RecoveryLease lease) {
		lock (_sync) {
			if (lease.Generation != _generation || _fallbackClaimed)
				return false;
			_fallbackClaimed = true;
			return true;
		}
	}

	internal void Reset() {
		lock (_sync) {
			// Bumping the generation makes earlier leases stale, so a late Complete or fallback
			// claim leaves the new generation untouched.
			_generation++;
			_fallbackClaimed = false;
			_attempted = false;
			_inFlight = false;
		}
	}
}

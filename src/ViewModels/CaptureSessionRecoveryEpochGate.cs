namespace SelvoNor.ViewModels;

/// <summary>
/// Numbers capture-session invalidations (a device detach, a session restart). Each epoch may
/// drive one managed-audio recovery: the first claim of the current epoch wins, a duplicate or
/// stale claim is refused.
/// </summary>
internal sealed class CaptureSessionRecoveryEpochGate
{
    private readonly object _sync = new();
    private long _epoch;
    private long _claimedEpoch;

    public long CurrentEpoch
    {
        get { lock (_sync) return _epoch; }
    }

    /// <summary>Starts a new epoch and claims it at once, so a reattach seen for it is a duplicate.</summary>
    public long BeginAndClaimInvalidation()
    {
        lock (_sync)
        {
            _epoch++;
            _claimedEpoch = _epoch;
            return _epoch;
        }
    }

    public bool TryClaim(long epoch)
    {
        lock (_sync)
        {
            if (epoch != _epoch || _claimedEpoch == epoch) return false;
            _claimedEpoch = epoch;
            return true;
        }
    }
}

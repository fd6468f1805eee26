namespace SelvoNor.CoreLogic;

/// <summary>
/// Owns the right of one capture start to publish its results. The owner stays current while
/// its selection intent is the gate's current one and nobody invalidated it; publication runs
/// under the owner's lock so it cannot interleave with an invalidation.
/// </summary>
public sealed class CaptureStartPublicationOwner
{
    private readonly CaptureSelectionIntentGate _gate;
    private readonly object _sync = new();
    private List<Action>? _invalidationCallbacks = new();
    private bool _invalidated;

    public CaptureStartPublicationOwner(CaptureSelectionIntentGate gate, CaptureSelectionPublicationIntent intent)
    {
        _gate = gate ?? throw new ArgumentNullException(nameof(gate));
        Intent = intent;
    }

    public CaptureSelectionPublicationIntent Intent { get; }

    public bool IsCurrent
    {
        get { lock (_sync) return IsCurrentCore(); }
    }

    private bool IsCurrentCore() => !_invalidated && _gate.IsCurrent(Intent);

    /// <summary>Runs <paramref name="publish"/> only while the owner is current.</summary>
    public bool TryPublish(Action publish)
    {
        ArgumentNullException.ThrowIfNull(publish);
        lock (_sync)
        {
            if (!IsCurrentCore()) return false;
            publish();
            return true;
        }
    }

    /// <summary>Retires the owner once; the registered callbacks run after the lock is left.</summary>
    public bool TryInvalidate()
    {
        List<Action>? callbacks;
        lock (_sync)
        {
            if (_invalidated) return false;
            _invalidated = true;
            callbacks = _invalidationCallbacks;
            _invalidationCallbacks = null;
        }
        if (callbacks != null)
            foreach (var callback in callbacks) callback();
        return true;
    }

    /// <summary>Runs <paramref name="callback"/> when the owner is invalidated (at once if it already is).</summary>
    public void RegisterInvalidation(Action callback)
    {
        ArgumentNullException.ThrowIfNull(callback);
        lock (_sync)
        {
            if (!_invalidated)
            {
                _invalidationCallbacks!.Add(callback);
                return;
            }
        }
        callback();
    }
}

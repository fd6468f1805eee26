using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Serializes the process-wide web-checkout return check and owns its lifetime.
/// Owner is the WebView2 that received NavigationStarted. Navigation support
/// URLs, the callback redirect and unrelated pages therefore cannot duplicate
/// the account sync or clear another checkout owner's unresolved marker.
/// </summary>
public sealed class WebStoreReturnGate<TOwner> where TOwner : class
{
    public sealed record Attempt(long Generation, TOwner Owner);

    private readonly object _gate = new();
    private readonly System.TimeProvider _clock;
    private readonly TimeSpan _lifetime;
    /// <summary>
    /// _armedAt is a TimeProvider timestamp, so lifetime checks never depend on wall-clock changes.
    /// </summary>
    private long _generation, _armedAt;
    private TOwner? _owner;
    private bool _leftWindow;
    // Deactivation UI has no useful completion notification. Retain only a
    // single already-paused retry across a window round-trip; returning an
    // actively polled window must not run the sync three times.
    private bool _retryOnActivation;
    private Attempt? _inFlight;

    public WebStoreReturnGate(System.TimeProvider? clock = null, TimeSpan? lifetime = null)
    {
        _clock = clock ?? System.TimeProvider.System;
        _lifetime = lifetime ?? TimeSpan.FromMinutes(30);
        // A zero or negative lifetime would expire every arm at once, so it is rejected.
        if (_lifetime <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(lifetime));
    }

    /// <summary>
    /// Make the next user-consented navigation the sole return trigger. Arming
    /// also supersedes a previous loading or settling attempt.
    /// </summary>
    public long Arm(TOwner owner)
    {
        ArgumentNullException.ThrowIfNull(owner);
        lock (_gate)
        {
            _owner = owner;
            _armedAt = _clock.GetTimestamp();
            _leftWindow = false;
            _retryOnActivation = false;
            // The new generation makes any attempt from an earlier arm stale in IsCurrent and
            // Complete.
            return ++_generation;
        }
    }

    /// <summary>Cancel only the exact structured artifact that launched a pay.</summary>
    public void Cancel(long generation)
    {
        lock (_gate)
        {
            // A stale generation cannot cancel a newer arm.
            if (_generation != generation) return;
            _owner = null;
            _leftWindow = false;
            _retryOnActivation = false;
        }
    }

    /// <summary>Remember that focus reached another application window.</summary>
    public void MarkWindowDeactivated()
    {
        lock (_gate) if (_owner is not null) _leftWindow = true;
    }

    /// <summary>
    /// Retry one paused sync on focus return. An actively polled Stripe window
    /// has no paused attempt because its tick owns the sync.
    /// </summary>
    public void MarkWindowActivated()
    {
        lock (_gate)
        {
            if (_owner is null) return;
            // An expired arm is cleared here, so returning focus after the lifetime never triggers
            // a sync.
            if (_clock.GetElapsedTime(_armedAt) >= _lifetime) { _owner = default; _leftWindow = false; _retryOnActivation = false; return; }
            // A paused retry is turned into one pending return check and then used up.
            if (_retryOnActivation) { _leftWindow = true; _retryOnActivation = false; }
        }
    }

    /// <summary>Supersede every checkout attempt; one app owns one credential file.</summary>
    public void CancelAll()
    {
        lock (_gate)
        {
            // Bumping the generation also stales any in-flight attempt, without waiting for it to
            // complete.
            _generation++;
            _owner = default;
            _leftWindow = false;
            _retryOnActivation = false;
        }
    }

    public bool IsCurrent(Attempt attempt)
    {
        lock (_gate)
        {
            return _generation == attempt.Generation
                   && _owner == attempt.Owner
                   && _clock.GetElapsedTime(_armedAt) < _lifetime;
        }
    }

    /// <summary>
    /// Claim the serialized return sync. A current artifact may retry only
    /// after its own window was deactivated and returned to focus.
    /// </summary>
    public bool TryBegin(out Attempt? attempt)
    {
        lock (_gate)
        {
            attempt = null;
            if (_owner is not null && _clock.GetElapsedTime(_armedAt) >= _lifetime)
                { _owner = default; _leftWindow = false; _retryOnActivation = false; }
            // Only one sync runs at a time, and only after focus has left the window since the
            // last arm or attempt.
            if (_owner is null || !_leftWindow || _inFlight is not null) return false;
            _leftWindow = false;
            attempt = _inFlight = new(_generation, _owner);
            return true;
        }
    }

    /// <summary>
    /// Finish the exact attempt. Keep an unresolved owner/window state only
    /// for a later current callback or retry.
    /// </summary>
    public void Complete(Attempt attempt, bool keepPending)
    {
        lock (_gate)
        {
            // Only the attempt that was actually begun may release the slot.
            if (!ReferenceEquals(_inFlight, attempt)) return;
            _inFlight = null;
            // A superseded attempt frees the slot but must not touch the newer arm's state.
            if (_generation != attempt.Generation) return;
            // A retry is only kept while an owner is still armed.
            _retryOnActivation = keepPending && _owner is not null;
            if (!keepPending) { _owner = default; _leftWindow = false; }
        }
    }
}

using System;

namespace SelvoNor.CoreLogic;

internal readonly record struct PririliaLinkProfileCommitOwner(long Generation)
{
    /// <summary>
    /// Generation 0 is the default value and never issued by Begin, so a default owner cannot
    /// commit.
    /// </summary>
    internal bool IsValid => Generation > 0;
}

// Owns the "bind only after a validated frame" transition. The lock keeps
// Begin, Retire, and TryCommit linearizable so a slow dialog response cannot
// persist a profile for an aborted or subsequently replaced attempt.
internal sealed class PririliaLinkDeviceProfileCommitPolicy
{
    private readonly object _gate = new();
    private long _generation;
    private PririliaLinkProfileCommitOwner _owner;
    private PririliaLinkPendingProfile? _pending;
    private bool _committed;

    internal PririliaLinkProfileCommitOwner Begin(PririliaLinkPendingProfile profile)
    {
        lock (_gate)
        {
            // Each Begin supersedes any earlier attempt; its owner no longer matches and can no
            // longer commit.
            _owner = new PririliaLinkProfileCommitOwner(++_generation);
            _pending = profile;
            _committed = false;
            return _owner;
        }
    }

    internal bool TryCommit(
        PririliaLinkProfileCommitOwner owner,
        bool didConnect,
        bool didReceiveDecodedFrame,
        out PririliaLinkPendingProfile? profile)
    {
        lock (_gate)
        {
            profile = null;
            // A commit needs the current owner, a pending profile, no earlier commit, a connection
            // and a decoded frame; any one missing returns false with a null profile.
            if (!owner.IsValid ||
                owner != _owner ||
                _committed ||
                _pending is null ||
                !didConnect ||
                !didReceiveDecodedFrame)
            {
                return false;
            }

            // Marked before returning so a second call for the same owner cannot commit twice.
            _committed = true;
            profile = _pending;
            return true;
        }
    }

    // Accepts durable persistence under the same lock that validates the
    // owner, so no other operation can interleave between validation and
    // acceptance.
    internal bool TryCommit(
        PririliaLinkProfileCommitOwner owner,
        bool didConnect,
        bool didReceiveDecodedFrame,
        Action<PririliaLinkPendingProfile> acceptPersistence)
    {
        ArgumentNullException.ThrowIfNull(acceptPersistence);
        lock (_gate)
        {
            if (!owner.IsValid ||
                owner != _owner ||
                _committed ||
                _pending is null ||
                !didConnect ||
                !didReceiveDecodedFrame)
            {
                return false;
            }

            _committed = true;
            // If acceptPersistence throws, the attempt stays marked committed and the lock is
            // released by the exception.
            acceptPersistence(_pending);
            return true;
        }
    }

    internal void Retire(PririliaLinkProfileCommitOwner owner)
    {
        lock (_gate)
        {
            // A stale owner must not retire a newer attempt that replaced it.
            if (owner != _owner)
                return;

            _owner = new PririliaLinkProfileCommitOwner(++_generation);
            _pending = null;
            _committed = false;
        }
    }

    internal void RetireCurrent()
    {
        lock (_gate)
        {
            // Bumps the generation unconditionally, so every outstanding owner becomes invalid.
            _owner = new PririliaLinkProfileCommitOwner(++_generation);
            _pending = null;
            _committed = false;
        }
    }
}

/*
 * Controls one quick-pairing admission and the network route it depends on. A prepared route
 * commits or rolls back exactly once and turns its commit result into a lease for the same
 * destination generation. The admission object stores one identity together with its lease, and
 * replays only an identical request while that lease still holds the destination. Tokens are
 * random 64-character hex strings, and a resolved identity may take control only when it carries
 * an authenticated identity.
 */
using System.Security.Cryptography;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Record-struct equality compares all six fields, which is what TryReplay relies on.
/// </summary>
internal readonly record struct PririliaLinkQuickPairRequestIdentity(
    long InvitationGeneration,
    string InvitationToken,
    string Host,
    int MediaPort,
    string PairingCode,
    string DeviceId);

internal sealed class PririliaLinkQuickPairRouteLease
{
    private readonly Func<bool> _retainsDestination;
    private readonly Func<ValueTask>? _rollback;

    public PririliaLinkQuickPairRouteLease(
        long destinationGeneration,
        Func<bool> retainsDestination,
        Func<ValueTask>? rollback = null)
    {
        DestinationGeneration = destinationGeneration;
        _retainsDestination = retainsDestination;
        _rollback = rollback;
    }

    internal long DestinationGeneration { get; }

    internal bool RetainsDestination
    {
        get
        {
            // If the callback throws, the destination is treated as no longer held.
            try { return _retainsDestination(); }
            catch { return false; }
        }
    }

    internal async ValueTask RollbackAsync()
    {
        if (_rollback is null) return;
        try { await _rollback().ConfigureAwait(false); }
        catch { }
    }
}

internal sealed class PririliaLinkQuickPairPreparedRoute
{
    private readonly Func<CancellationToken, Task<PririliaLinkQuickPairRouteLease?>> _commit;
    private readonly Func<ValueTask>? _rollback;
    private int _completed;

    public PririliaLinkQuickPairPreparedRoute(
        long destinationGeneration,
        Func<CancellationToken, Task<PririliaLinkQuickPairRouteLease?>> commit,
        Func<ValueTask>? rollback = null)
    {
        DestinationGeneration = destinationGeneration;
        _commit = commit;
        _rollback = rollback;
    }

    internal long DestinationGeneration { get; }

    internal async Task<PririliaLinkQuickPairRouteLease?> CommitAsync(CancellationToken cancellationToken)
    {
        // _completed is 0 while pending, 1 once a commit has started and 2 after a rollback, so a
        // second commit, or a commit after a rollback, returns null without calling the delegate.
        if (Interlocked.CompareExchange(ref _completed, 1, 0) != 0) return null;
        try
        {
            var route = await _commit(cancellationToken).ConfigureAwait(false);
            // A lease for a different generation is rolled back, and then this prepared route is
            // rolled back as well.
            if (route is not null && route.DestinationGeneration == DestinationGeneration) return route;
            if (route is not null) await route.RollbackAsync().ConfigureAwait(false);
        }
        catch
        {
            // The commit exception is rethrown after rollback, and any rollback failure is
            // swallowed so it cannot hide the original error.
            await RollbackCoreAsync().ConfigureAwait(false);
            throw;
        }
        await RollbackCoreAsync().ConfigureAwait(false);
        return null;
    }

    internal async ValueTask RollbackAsync()
    {
        // Does nothing once a commit has started, because from then on CommitAsync owns the
        // cleanup.
        if (Interlocked.CompareExchange(ref _completed, 2, 0) != 0) return;
        await RollbackCoreAsync().ConfigureAwait(false);
    }

    private async ValueTask RollbackCoreAsync()
    {
        if (_rollback is null) return;
        try { await _rollback().ConfigureAwait(false); }
        catch { }
    }
}

internal sealed class PririliaLinkQuickPairAdmission
{
    private PririliaLinkQuickPairRequestIdentity? _acceptedIdentity;
    private PririliaLinkQuickPairRouteLease? _acceptedRoute;

    internal bool HasAccepted => _acceptedIdentity is not null;

    internal bool TryReplay(PririliaLinkQuickPairRequestIdentity identity)
    {
        return _acceptedIdentity is { } accepted && accepted == identity &&
               _acceptedRoute is { } route && route.RetainsDestination;
    }

    internal bool Accept(PririliaLinkQuickPairRequestIdentity identity, PririliaLinkQuickPairRouteLease route)
    {
        // Only the first acceptance succeeds, and it needs a positive generation and a lease that
        // still holds its destination.
        if (HasAccepted || route.DestinationGeneration <= 0 || !route.RetainsDestination) return false;
        _acceptedIdentity = identity;
        _acceptedRoute = route;
        return true;
    }
}

internal static class PririliaLinkQuickPairToken
{
    internal const int HexLength = 64;

    /// <summary>
    /// GetHexString's default output is uppercase, and lowering it gives the canonical form;
    /// IsValid still accepts either case.
    /// </summary>
    internal static string Generate()
        => RandomNumberGenerator.GetHexString(HexLength).ToLowerInvariant();

    internal static bool IsValid(string? token)
        => token is { Length: HexLength } && token.All(Uri.IsHexDigit);
}

internal sealed record PririliaLinkQuickPairAuthenticatedIdentity(
    string DeviceId,
    string DeviceName,
    string Platform);

internal sealed record PririliaLinkQuickPairResolvedIdentity(
    string DeviceId,
    string DeviceName,
    string Platform,
    PririliaLinkQuickPairAuthenticatedIdentity? AuthenticatedIdentity)
{
    internal bool ControlEligible => AuthenticatedIdentity is not null;
}

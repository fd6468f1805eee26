using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Entitlement;

/// <summary>
/// Captures the session generation, bearer and canonical account ID observed
/// together under the provider's session lock.
/// </summary>
public sealed record AuthenticatedAccountSession(
    long Generation,
    string AccessToken,
    string AccountId);

/// <summary>
/// Event payload for an entitlement limit change; it carries both the account generation and the
/// configuration generation so receivers can discard stale notifications.
/// </summary>
public sealed class VerifiedLinkIngressEntitlementChange : EventArgs
{
    public VerifiedLinkIngressEntitlementChange(
        VerifiedLinkIngressEntitlementChangeKind kind,
        long accountGeneration,
        int configurationGeneration,
        string accountId,
        string region,
        int leaseRevision,
        int policyRevision,
        string policySha256,
        int previousLimit,
        int currentLimit)
    {
        Kind = kind;
        AccountGeneration = accountGeneration;
        ConfigurationGeneration = configurationGeneration;
        AccountId = accountId;
        Region = region;
        LeaseRevision = leaseRevision;
        PolicyRevision = policyRevision;
        PolicySha256 = policySha256;
        PreviousLimit = previousLimit;
        CurrentLimit = currentLimit;
    }

    public VerifiedLinkIngressEntitlementChangeKind Kind { get; }
    public long AccountGeneration { get; }
    public int ConfigurationGeneration { get; }
    public string AccountId { get; }
    public string Region { get; }
    public int LeaseRevision { get; }
    public int PolicyRevision { get; }
    public string PolicySha256 { get; }
    public int PreviousLimit { get; }
    public int CurrentLimit { get; }
}

public sealed record AccountLoginEpoch(long Epoch, string AccountId);

/// <summary>
/// Binds a secure-storage save to the exact source account revision that
/// produced it.
/// </summary>
public sealed record AccountSessionCheckpoint(
    long Generation,
    string AccessToken,
    string AccountId,
    StoredAccountCredential Credential);

/// <summary>
/// Describes the complete consequences of one guarded logout attempt.
/// <see cref="Matched"/> indicates that the operation still corresponded
/// to the source session when it began; <see cref="LocallyDurable"/>
/// indicates that the operation completed its local invalidation path and may
/// notify the daemon or clear window-local UI. Neither value is service
/// revocation evidence.
/// </summary>
public sealed record SessionInvalidationResult(bool Matched, bool LocallyDurable);

/// <summary>
/// Supplies no access token, for callers that know that no identity is
/// required. Normal services must use
/// <see cref="SessionAccessTokenProvider.GetAccessTokenAsync"/> instead.
/// </summary>
public sealed class NullAccessTokenProvider : IAccessTokenProvider
{
    public string? AccessToken => null;
}

public sealed class SessionAccessTokenProvider : IRefreshingAccessTokenProvider, IAtomicAccountSessionCommitGuard, IAccountLoginEpochGuard
{
    /// <summary>
    /// Refreshing this long before the stated expiry covers clock skew and request latency.
    /// </summary>
    private static readonly TimeSpan ExpirySkew = TimeSpan.FromSeconds(30);
    private readonly object _refreshLock = new();
    private string? _accessToken;
    private string? _accountId;
    private DateTimeOffset? _expiresAt;
    private Func<CancellationToken, Task<AccessTokenRefreshResult>>? _refresh;
    private Task<string?>? _refreshTask;
    private long _sessionRevision;
    private long _loginEpoch;

    public event EventHandler? AccessTokenChanged;

    public string? AccessToken
    {
        get
        {
            lock (_refreshLock)
            {
                return _accessToken;
            }
        }
        set => SetAccessToken(value, null);
    }

    public void ConfigureRefresh(Func<CancellationToken, Task<AccessTokenRefreshResult>> refresh)
    {
        _refresh = refresh ?? throw new ArgumentNullException(nameof(refresh));
    }

    public void SetAccessToken(string? accessToken, int? expiresIn, bool notifySessionChange = true)
    {
        bool changed;
        lock (_refreshLock)
        {
            // Compared before assignment so the event fires only on a real bearer change, not on a
            // repeated set of the same value.
            changed = !string.Equals(_accessToken, accessToken, StringComparison.Ordinal);
            // With notifySessionChange false, the revision stays the same so existing checkpoints
            // remain valid, and no event is raised.
            if (notifySessionChange)
            {
                _sessionRevision++;
            }

            // A caller may know a bearer without universally binding it to
            // the canonical account. Bump the login epoch so account-scoped
            // services wait for the next authoritative verification rather
            // than applying a vanished binding to the new bearer.
            _loginEpoch++;

            _accessToken = accessToken;
            _accountId = null;
            // A negative lifetime is clamped to zero, which marks the token due for refresh at
            // once; a blank token never carries an expiry.
            _expiresAt = !string.IsNullOrWhiteSpace(accessToken) && expiresIn is { } seconds
                ? DateTimeOffset.UtcNow.AddSeconds(Math.Max(0, seconds))
                : null;
        }

        if (changed && notifySessionChange)
        {
            // The event is raised outside the lock so handlers may call back into the provider
            // without deadlocking.
            AccessTokenChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Atomically seeds the exact account generation for a bearer and its
    /// canonical account. Unlike plain
    /// <see cref="SetAccessToken(string?,int?,bool)"/>, this binds canonical
    /// identity in the same critical section as the bearer.
    /// </summary>
    public void SetAuthenticatedSession(string accessToken, int? expiresIn, string accountId)
    {
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            throw new ArgumentException("Access token is required", nameof(accessToken));
        }

        if (!CanonicalAccountId.IsValid(accountId))
        {
            throw new ArgumentException("Canonical account ID is required", nameof(accountId));
        }

        bool changed;
        lock (_refreshLock)
        {
            // A changed account ID with the same bearer still counts as a change, because
            // account-scoped listeners must rebind.
            changed = !string.Equals(_accessToken, accessToken, StringComparison.Ordinal)
                || !string.Equals(_accountId, accountId, StringComparison.Ordinal);
            _sessionRevision++;
            _loginEpoch++;
            _accessToken = accessToken;
            _accountId = accountId;
            _expiresAt = expiresIn is { } seconds
                ? DateTimeOffset.UtcNow.AddSeconds(Math.Max(0, seconds))
                : null;
        }

        if (changed)
        {
            AccessTokenChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Captures a raw access/session checkpoint and its same-generation
    /// credential while holding the provider's session lock. No provider event
    /// or storage callback can intervene between the three reads.
    /// </summary>
    public AccountSessionCheckpoint CaptureCheckpoint(Func<StoredAccountCredential> loadCredential)
    {
        ArgumentNullException.ThrowIfNull(loadCredential);
        lock (_refreshLock)
        {
            return new AccountSessionCheckpoint(
                _sessionRevision,
                _accessToken,
                _accountId,
                loadCredential());
        }
    }

    /// <summary>
    /// Mutates provider and storage as one critical section. A stale
    /// checkpoint rejects the whole operation. When
    /// <paramref name="commitCredential"/> returns false, the provider
    /// clears its own session. The caller must verify the result
    /// rather than assuming that a contended file write completed.
    /// </summary>
    public bool TryCommitAuthenticatedSession(
        AccountSessionCheckpoint expected,
        string accessToken,
        int? expiresIn,
        string accountId,
        Func<bool> commitCredential)
    {
        ArgumentNullException.ThrowIfNull(commitCredential);
        if (!CanonicalAccountId.IsValid(accountId) || string.IsNullOrWhiteSpace(accessToken))
        {
            return false;
        }

        bool changed;
        bool committed;
        lock (_refreshLock)
        {
            // All three fields must match; the revision alone is not enough, because a comparison
            // of bearer and account ID also catches a session that was replaced.
            if (_sessionRevision != expected.Generation
                || !string.Equals(_accessToken, expected.AccessToken, StringComparison.Ordinal)
                || !string.Equals(_accountId, expected.AccountId, StringComparison.Ordinal))
            {
                return false;
            }

            // The storage write runs under the session lock, so no other mutator can interleave
            // between the check and the save.
            committed = commitCredential();
            if (!committed)
            {
                // Fail closed in memory while still holding the session lock.
                changed = !string.IsNullOrWhiteSpace(_accessToken)
                    || !string.IsNullOrWhiteSpace(_accountId);
                _sessionRevision++;
                _loginEpoch++;
                _accessToken = null;
                _accountId = null;
                _expiresAt = null;
            }
            else
            {
                changed = !string.Equals(_accessToken, accessToken, StringComparison.Ordinal)
                    || !string.Equals(_accountId, accountId, StringComparison.Ordinal);
                _sessionRevision++;
                _loginEpoch++;
                _accessToken = accessToken;
                _accountId = accountId;
                _expiresAt = expiresIn is { } seconds
                    ? DateTimeOffset.UtcNow.AddSeconds(Math.Max(0, seconds))
                    : null;
            }
        }

        if (changed)
        {
            AccessTokenChanged?.Invoke(this, EventArgs.Empty);
        }

        return committed;
    }

    public void InvalidateSession(Action invalidateCredential)
    {
        ArgumentNullException.ThrowIfNull(invalidateCredential);
        bool changed;
        lock (_refreshLock)
        {
            changed = !string.IsNullOrWhiteSpace(_accessToken)
                || !string.IsNullOrWhiteSpace(_accountId);
            _sessionRevision++;
            _loginEpoch++;
            _accessToken = null;
            _accountId = null;
            _expiresAt = null;
            // The credential callback runs after memory is cleared but still inside the lock; if
            // it throws, memory stays cleared and no event is raised.
            invalidateCredential();
        }

        if (changed)
        {
            AccessTokenChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Clears memory and deletes the durable account metadata only if the
    /// source session is still the one that initiated the user-visible
    /// logout. Explicit invalidation is itself a new user decision, so a
    /// successful call advances both generations even when a direct test or
    /// caller only had a bearer and no canonical identity.
    /// </summary>
    public SessionInvalidationResult TryInvalidateSession(
        AccountSessionCheckpoint expected,
        Func<bool> invalidateCredential)
    {
        ArgumentNullException.ThrowIfNull(invalidateCredential);
        bool changed;
        bool locallyDurable;
        lock (_refreshLock)
        {
            if (_sessionRevision != expected.Generation
                || !string.Equals(_accessToken, expected.AccessToken, StringComparison.Ordinal)
                || !string.Equals(_accountId, expected.AccountId, StringComparison.Ordinal))
            {
                return new SessionInvalidationResult(Matched: false, LocallyDurable: false);
            }

            // A durable erasure failure must not be presented as
            // confirmation that the local account association was removed.
            locallyDurable = invalidateCredential();
            changed = !string.IsNullOrWhiteSpace(_accessToken)
                || !string.IsNullOrWhiteSpace(_accountId);
            _sessionRevision++;
            _loginEpoch++;
            _accessToken = null;
            _accountId = null;
            _expiresAt = null;
        }

        if (changed)
        {
            AccessTokenChanged?.Invoke(this, EventArgs.Empty);
        }

        return new SessionInvalidationResult(
            Matched: true,
            LocallyDurable: locallyDurable);
    }

    public bool TryCaptureAuthenticatedSession(out AuthenticatedAccountSession? session)
    {
        lock (_refreshLock)
        {
            // Only a session with both a bearer and a valid canonical account ID can be captured;
            // a bearer-only session set through SetAccessToken returns false.
            if (string.IsNullOrWhiteSpace(_accessToken)
                || !CanonicalAccountId.IsValid(_accountId))
            {
                session = null;
                return false;
            }

            session = new AuthenticatedAccountSession(
                _sessionRevision,
                _accessToken,
                _accountId);
            return true;
        }
    }

    /// <summary>
    /// Runs <paramref name="commit"/> under the session lock only while the
    /// captured session is still current. No provider mutator can change the
    /// session during that compound transition.
    /// </summary>
    public bool TryCommitForSession(AuthenticatedAccountSession expected, Func<bool> commit)
    {
        ArgumentNullException.ThrowIfNull(commit);
        lock (_refreshLock)
        {
            // The commit runs only after all checks pass, thanks to short-circuit evaluation, and
            // it runs under the lock.
            return _sessionRevision == expected.Generation
                && string.Equals(_accessToken, expected.AccessToken, StringComparison.Ordinal)
                && string.Equals(_accountId, expected.AccountId, StringComparison.Ordinal)
                && commit();
        }
    }

    public bool TryCaptureLoginEpoch(out AccountLoginEpoch? epoch)
    {
        lock (_refreshLock)
        {
            if (string.IsNullOrWhiteSpace(_accessToken)
                || !CanonicalAccountId.IsValid(_accountId))
            {
                epoch = null;
                return false;
            }

            epoch = new AccountLoginEpoch(_loginEpoch, _accountId);
            return true;
        }
    }

    public bool IsCurrentLoginEpoch(AccountLoginEpoch expected)
    {
        lock (_refreshLock)
        {
            // The epoch alone is not trusted: a cleared bearer or a different account ID also
            // invalidates the captured epoch.
            return _loginEpoch == expected.Epoch
                && !string.IsNullOrWhiteSpace(_accessToken)
                && string.Equals(_accountId, expected.AccountId, StringComparison.Ordinal);
        }
    }

    public Task<string?> GetAccessTokenAsync(CancellationToken cancellationToken = default)
    {
        if (!NeedsRefresh())
        {
            // The token is read here outside the lock, so it may differ from the one NeedsRefresh
            // just checked if another thread mutates the session in between.
            return Task.FromResult(_accessToken);
        }

        return RefreshSingleFlightAsync(rejectedAccessToken: null, cancellationToken);
    }

    public Task<string?> RefreshAfterUnauthorizedAsync(
        string? rejectedAccessToken,
        CancellationToken cancellationToken = default)
    {
        // A blank rejected token means the caller does not know which bearer failed, so this falls
        // back to the normal expiry check.
        return string.IsNullOrWhiteSpace(rejectedAccessToken)
            ? GetAccessTokenAsync(cancellationToken)
            : RefreshSingleFlightAsync(rejectedAccessToken, cancellationToken);
    }

    private bool NeedsRefresh()
    {
        lock (_refreshLock)
        {
            return NeedsRefreshLocked();
        }
    }

    private bool NeedsRefreshLocked()
    {
        // A token with no known expiry never counts as expiring; one counts as expired 30 seconds
        // early, so a token at 12:00:00 is refreshed from 11:59:30 on.
        return string.IsNullOrWhiteSpace(_accessToken) ||
               _expiresAt is { } expiresAt &&
               expiresAt <= DateTimeOffset.UtcNow.Add(ExpirySkew);
    }

    private Task<string?> RefreshSingleFlightAsync(
        string? rejectedAccessToken,
        CancellationToken cancellationToken)
    {
        long startingRevision;
        string? expectedAccessToken;
        Task<string?> joinedRefresh;

        lock (_refreshLock)
        {
            // A 401 for a bearer that has already been replaced is answered with the current
            // bearer, so a stale rejection does not trigger a second refresh.
            if (!string.IsNullOrEmpty(rejectedAccessToken)
                && !string.Equals(_accessToken, rejectedAccessToken, StringComparison.Ordinal))
            {
                return Task.FromResult(_accessToken);
            }

            if (_refresh is null)
            {
                // With no refresh delegate configured, an expired or missing token yields null
                // rather than a bearer that is about to be rejected.
                return Task.FromResult(NeedsRefreshLocked() ? null : _accessToken);
            }

            // Single flight: the first caller starts the refresh and later callers join the same
            // task until it clears itself.
            if (_refreshTask is null)
            {
                startingRevision = _sessionRevision;
                expectedAccessToken = _accessToken;

                // Callers may cancel their wait, but persistence and session
                // mutation belong to the shared refresh and must run exactly
                // once with an uncancelled token.
                _refreshTask = Task.Run(() => RunRefreshAsync(startingRevision, expectedAccessToken));
            }

            joinedRefresh = _refreshTask;
        }

        // WaitAsync cancels only this caller's wait; the shared refresh keeps running for the
        // other callers.
        return joinedRefresh.WaitAsync(cancellationToken);
    }

    private async Task<string?> RunRefreshAsync(long startingRevision, string? expectedAccessToken)
    {
        AccessTokenRefreshResult? result = null;
        var credentialCommitted = false;

        try
        {
            result = await _refresh!(CancellationToken.None).ConfigureAwait(false);
            bool changed;
            bool credentialStateChanged;
            string? committedAccessToken;

            lock (_refreshLock)
            {
                // Explicitly set, cleared, or newly claimed credentials take
                // precedence over an automatic refresh started before that
                // event. Without this, a late account-generation-1 refresh
                // could publish its bearer after account-generation-2 was
                // imported or after logout.
                if (_sessionRevision != startingRevision
                    || !string.Equals(_accessToken, expectedAccessToken, StringComparison.Ordinal))
                {
                    // A refresh that started before a login, logout or explicit set returns
                    // whatever is current now and publishes nothing, so a late result can never
                    // overwrite the newer session.
                    return _accessToken;
                }

                // A null result, an invalid canonical account ID or a false commit callback all
                // count as a failed commit; a missing callback counts as success, so nothing needs
                // saving.
                credentialCommitted = result is not null
                    && CanonicalAccountId.IsValid(result.AccountId)
                    && (result.CommitCredential?.Invoke() ?? true);
                // An uncommitted refresh clears the bearer instead of keeping the old one, so
                // callers never keep using a session whose stored credential no longer matches.
                committedAccessToken = credentialCommitted ? result?.AccessToken : null;
                var committedExpiresIn = result?.ExpiresIn;
                var committedAccountId = !string.IsNullOrWhiteSpace(committedAccessToken)
                    && credentialCommitted
                    ? result?.AccountId
                    : null;
                // The event fires only when the bound account changes, so a routine token rotation
                // for the same account raises no AccessTokenChanged.
                changed = !string.Equals(_accountId, committedAccountId, StringComparison.Ordinal);
                // The login epoch advances only when the session ends or the account ID differs
                // from the one currently held, so account-scoped services keep their binding
                // across a plain bearer rotation for the same account.
                credentialStateChanged = string.IsNullOrWhiteSpace(committedAccessToken)
                    || !string.Equals(_accountId, result?.AccountId, StringComparison.Ordinal);
                if (credentialStateChanged)
                {
                    _loginEpoch++;
                }

                _accessToken = committedAccessToken;
                _accountId = committedAccountId;
                _expiresAt = !string.IsNullOrWhiteSpace(committedAccessToken) && committedExpiresIn is { } seconds
                    ? DateTimeOffset.UtcNow.AddSeconds(Math.Max(0, seconds))
                    : null;
                // The revision advances even on a same-account rotation, so checkpoints captured
                // before the refresh become stale and their commits are rejected.
                _sessionRevision++;
            }

            // These callbacks run outside the lock so they cannot re-enter the provider while the
            // session lock is held.
            if (!credentialCommitted)
            {
                result?.OnCredentialCommitFailed?.Invoke();
            }

            if (string.IsNullOrWhiteSpace(committedAccessToken))
            {
                result?.OnSessionCleared?.Invoke();
            }

            if (changed)
            {
                AccessTokenChanged?.Invoke(this, EventArgs.Empty);
            }

            return committedAccessToken;
        }
        finally
        {
            lock (_refreshLock)
            {
                // Clearing the shared task in finally, even when the refresh delegate throws, lets
                // the next caller start a fresh refresh instead of joining a faulted task forever.
                _refreshTask = null;
            }
        }
    }
}

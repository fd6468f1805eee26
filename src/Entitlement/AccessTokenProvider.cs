/*
 * Defines layered token-provider contracts: a base that exposes the current access token, and
 * three extensions adding async retrieval with refresh after rejection, login-epoch capture and
 * checking, and session-bound commits.
 */
namespace SelvoNor.Entitlement;

public interface IAccessTokenProvider
{
    string AccessToken { get; }
}

public interface IRefreshingAccessTokenProvider : IAccessTokenProvider
{
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);
    Task<string> RefreshAfterUnauthorizedAsync(string rejectedAccessToken, CancellationToken cancellationToken = default);
}

public interface IAccountLoginEpochGuard : IAccessTokenProvider
{
    bool TryCaptureLoginEpoch(out AccountLoginEpoch epoch);
    bool IsCurrentLoginEpoch(AccountLoginEpoch expected);
}

public interface IAtomicAccountSessionCommitGuard : IAccessTokenProvider
{
    bool TryCaptureAuthenticatedSession(out AuthenticatedAccountSession session);
    /// <summary>
    /// The commit is passed as a delegate, so the implementation decides whether it runs against
    /// the captured session; the bool reports the outcome.
    /// </summary>
    bool TryCommitForSession(AuthenticatedAccountSession expected, Func<bool> commit);
}

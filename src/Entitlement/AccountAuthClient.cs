/*
 * Contracts that account code depends on: access token providers, guards that tie work to one
 * login epoch or authenticated session, and a browser that runs authorization and returns its
 * callback.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace SelvoNor.Entitlement;

public enum AccountRegion
{
    Global,
    Cn
}

public interface IAccessTokenProvider
{
    string AccessToken { get; }
}

public interface IRefreshingAccessTokenProvider : IAccessTokenProvider
{
    Task<string> GetAccessTokenAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Receives the token the server rejected, so the implementation can compare it with the token
    /// it currently holds.
    /// </summary>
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
    /// The commit delegate reports its own success as a bool; the expected session is one captured
    /// earlier through TryCaptureAuthenticatedSession.
    /// </summary>
    bool TryCommitForSession(AuthenticatedAccountSession expected, Func<bool> commit);
}

public interface IAccountBrowser
{
    /// <summary>
    /// The factory builds the authorize URL from a string; expectedState is the state value the
    /// callback is checked against.
    /// </summary>
    Task<BrowserCallback> AuthorizeAsync(
        Func<string, Uri> authorizeUrlFactory,
        string expectedState,
        CancellationToken cancellationToken);
}

using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SelvoNor.Entitlement;

/// <summary>
/// Adds the current bearer to an outbound HTTP request. Owns
/// no token bytes beyond the request header it constructs and does not perform
/// any blocking work or expose diagnostic details about authentication state.
/// </summary>
public static class BearerRequestAuthenticator
{
    private static readonly HttpRequestOptionsKey<AuthenticatedAccountSession> AuthenticatedSessionOwnerKey =
        new("SelvoNor.AuthenticatedSessionOwner");

    /// <summary>
    /// A null provider is treated the same as a blank token, so no header is added and false is
    /// returned.
    /// </summary>
    public static bool Apply(HttpRequestMessage request, IAccessTokenProvider? tokenProvider)
        => Apply(request, tokenProvider?.AccessToken);

    public static bool Apply(HttpRequestMessage request, string? accessToken)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A blank token leaves any existing Authorization header untouched and reports false, so
        // callers can tell an anonymous send from an authenticated one.
        if (string.IsNullOrWhiteSpace(accessToken)) return false;
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return true;
    }

    /// <summary>
    /// Sends one authenticated request and permits one follow-up after an
    /// auth-time 401, using refresh-capable bearer wiring when it is available.
    /// </summary>
    public static async Task<HttpResponseMessage> SendWithSingleRetryAsync(
        HttpClient http,
        Func<HttpRequestMessage> requestFactory,
        IAccessTokenProvider? tokenProvider,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(http);
        ArgumentNullException.ThrowIfNull(requestFactory);

        // A refreshing provider may hand back a newer token than its cached AccessToken, so it is
        // asked asynchronously before the first send.
        string? token = tokenProvider is IRefreshingAccessTokenProvider refreshing
            ? await refreshing.GetAccessTokenAsync(cancellationToken).ConfigureAwait(false)
            : tokenProvider?.AccessToken;

        var response = await SendAsync(http, requestFactory, tokenProvider, token, cancellationToken)
            .ConfigureAwait(false);
        // A retry happens only for a 401 that followed a real bearer from a refreshing provider.
        // Anonymous 401s and plain providers return the first response unchanged.
        if (response.StatusCode != HttpStatusCode.Unauthorized ||
            tokenProvider is not IRefreshingAccessTokenProvider refreshingProvider ||
            string.IsNullOrWhiteSpace(token))
        {
            return response;
        }

        // The rejected response is disposed before refreshing, because the caller only ever
        // receives the final response.
        response.Dispose();
        // The rejected token is passed in so the provider can tell whether another caller already
        // replaced it.
        string? refreshedToken = await refreshingProvider
            .RefreshAfterUnauthorizedAsync(token, cancellationToken)
            .ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(refreshedToken))
        {
            // This synthetic 401 has no RequestMessage, so TryGetAuthenticatedSessionOwner returns
            // false for it.
            return new HttpResponseMessage(HttpStatusCode.Unauthorized);
        }

        // Only one retry is made. A second 401 is returned to the caller as is.
        return await SendAsync(http, requestFactory, tokenProvider, refreshedToken, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Attaches immutable account-scope ownership to an authenticated result
    /// attempt. Network composition can use this to discard a response that
    /// straddles a logout or sign-in before optimistic state is committed.
    /// </summary>
    public static void AttachAuthenticatedSessionOwner(
        HttpRequestMessage request,
        AuthenticatedAccountSession owner)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(owner);
        request.Options.Set(AuthenticatedSessionOwnerKey, owner);
    }

    /// <summary>
    /// Retrieves the account-scope owner explicitly attached to the response's
    /// original request without reading lease or request body data.
    /// </summary>
    public static bool TryGetAuthenticatedSessionOwner(
        HttpResponseMessage response,
        out AuthenticatedAccountSession owner)
    {
        ArgumentNullException.ThrowIfNull(response);
        // Only an owner attached through the request options is reported. A response without a
        // request, or one sent anonymously, yields false.
        if (response.RequestMessage is not null &&
            response.RequestMessage.Options.TryGetValue(
                AuthenticatedSessionOwnerKey,
                out AuthenticatedAccountSession? attachedOwner))
        {
            owner = attachedOwner;
            return true;
        }

        // The null here is never meant to be read, because the method returns false.
        owner = null!;
        return false;
    }

    private static async Task<HttpResponseMessage> SendAsync(
        HttpClient http,
        Func<HttpRequestMessage> requestFactory,
        IAccessTokenProvider? tokenProvider,
        string? accessToken,
        CancellationToken cancellationToken)
    {
        // The factory builds a fresh message on each attempt, because an HttpRequestMessage cannot
        // be sent twice.
        using var request = requestFactory();
        Apply(request, accessToken);
        // The owner is attached only when the captured session still holds the exact token being
        // sent. A session that changed between fetching and sending then leaves the response
        // without an owner.
        if (!string.IsNullOrWhiteSpace(accessToken) &&
            tokenProvider is IAtomicAccountSessionCommitGuard guard &&
            guard.TryCaptureAuthenticatedSession(out AuthenticatedAccountSession owner) &&
            string.Equals(owner.AccessToken, accessToken, StringComparison.Ordinal))
        {
            AttachAuthenticatedSessionOwner(request, owner);
        }

        var response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The response is pointed back at this request so the attached owner can be found from the
        // response.
        response.RequestMessage = request;
        return response;
    }
}

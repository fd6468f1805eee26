/*
 * Builds the authorize URL and posts JSON to the account service's OAuth, inline sign-in and
 * member routes, all under the current AccountEndpoint's API base. Inline sign-in sends
 * credentials with the same PKCE, state and device fields as the authorize URL and gets back a
 * code, which ExchangeAsync trades for tokens with the matching verifier. Every call goes through
 * SendAsync and ReadAnswerAsync, so failures share one shape: transport errors and timeouts become
 * NETWORK, non-success statuses become the server's error, and non-JSON bodies become
 * INVALID_RESPONSE. RoutedTo copies the settings to another endpoint.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelvoNor.Entitlement;

/// <summary>
/// Talks to the account service of one account endpoint: the OAuth authorize/token/revoke routes
/// (PKCE, public client), the inline email/phone/password sign-in routes that return an
/// authorization code, and the signed-in trial, gift and first-frame routes. Every request goes to
/// <see cref="AccountEndpoint"/>; a non-success answer becomes an <see cref="AccountException"/>
/// from its error code, and a transport failure a Network one.
/// </summary>
public sealed class OAuthClient
{
    /// <summary>
    /// Applied to each per-request HttpClient. When it elapses without caller cancellation,
    /// ReadAnswerAsync reports NETWORK.
    /// </summary>
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    private readonly string _redirectUri;
    private readonly string _baseUrl;
    private readonly string _clientId;
    private readonly string _platform;
    /// <summary>
    /// Optional shared handler; when it is null, each request uses a default HttpClient.
    /// </summary>
    private readonly HttpMessageHandler? _handler;

    public OAuthClient(
        string redirectUri,
        string baseUrl,
        string clientId,
        string platform,
        HttpMessageHandler? handler,
        AccountEndpoint accountEndpoint)
    {
        // Only redirectUri and accountEndpoint are null-checked; the other settings are stored as
        // given.
        _redirectUri = redirectUri ?? throw new ArgumentNullException(nameof(redirectUri));
        _baseUrl = baseUrl;
        _clientId = clientId;
        _platform = platform;
        _handler = handler;
        AccountEndpoint = accountEndpoint ?? throw new ArgumentNullException(nameof(accountEndpoint));
    }

    public AccountEndpoint AccountEndpoint { get; }

    /// <summary>
    /// The same client settings sent to another account endpoint (the owner of a code).
    /// </summary>
    public OAuthClient RoutedTo(AccountEndpoint endpoint) =>
        new(_redirectUri, _baseUrl, _clientId, _platform, _handler, endpoint);

    /// <summary>
    /// Query values are percent-escaped except the fixed response_type and code_challenge_method
    /// and the region, which is appended exactly as ExpectedLeaseRegion gives it. provider and
    /// prompt=login are added only when asked for.
    /// </summary>
    public Uri BuildAuthorizeUrl(
        PkcePair pkce,
        string state,
        string nonce,
        string installId,
        string deviceName,
        string? provider = null,
        bool prompt = false)
    {
        var query = new List<string>
        {
            "response_type=code",
            "client_id=" + Uri.EscapeDataString(_clientId),
            "redirect_uri=" + Uri.EscapeDataString(_redirectUri),
            "code_challenge=" + Uri.EscapeDataString(pkce.Challenge),
            "code_challenge_method=S256",
            "state=" + Uri.EscapeDataString(state),
            "nonce=" + Uri.EscapeDataString(nonce),
            "platform=" + Uri.EscapeDataString(_platform),
            "install_id=" + Uri.EscapeDataString(installId),
            "device_name=" + Uri.EscapeDataString(deviceName),
            "region=" + AccountEndpoint.ExpectedLeaseRegion
        };
        if (!string.IsNullOrEmpty(provider)) query.Add("provider=" + Uri.EscapeDataString(provider));
        if (prompt) query.Add("prompt=login");
        return new UriBuilder(Route("/oauth/authorize")) { Query = string.Join("&", query) }.Uri;
    }

    /// <summary>
    /// redirect_uri and client_id repeat what the authorize step sent. codeVerifier must be the
    /// verifier of the PkcePair whose challenge went out there.
    /// </summary>
    public async Task<OAuthTokenResponse> ExchangeAsync(string code, string codeVerifier, CancellationToken cancellationToken)
    {
        var body = await SendAsync(HttpMethod.Post, "/oauth/token", new JsonObject
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["code_verifier"] = codeVerifier,
            ["redirect_uri"] = _redirectUri,
            ["client_id"] = _clientId
        }, null, cancellationToken).ConfigureAwait(false);
        return ReadToken(body);
    }

    public async Task<OAuthTokenResponse> RefreshAsync(string refreshToken, CancellationToken cancellationToken)
    {
        var body = await SendAsync(HttpMethod.Post, "/oauth/token", new JsonObject
        {
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = refreshToken,
            ["client_id"] = _clientId
        }, null, cancellationToken).ConfigureAwait(false);
        return ReadToken(body);
    }

    /// <summary>
    /// A revoke that the server answers with an error still throws, through the same answer
    /// handling as every other route.
    /// </summary>
    public Task RevokeAsync(string refreshToken, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, "/oauth/revoke", new JsonObject
        {
            ["token"] = refreshToken,
            ["token_type_hint"] = "refresh_token",
            ["client_id"] = _clientId
        }, null, cancellationToken);

    public Task RequestEmailCodeAsync(string email, string locale, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, "/auth/email/code", new JsonObject
        {
            ["email"] = email,
            ["locale"] = locale
        }, null, cancellationToken);

    public Task RequestPhoneCodeAsync(string phone, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, "/auth/phone/code", new JsonObject { ["phone"] = phone }, null, cancellationToken);

    public Task<NativeOAuthAuthorization> VerifyEmailCodeAsync(
        string email, string code, PkcePair pkce, string state, string nonce, string installId, string deviceName,
        CancellationToken cancellationToken) =>
        AuthorizeInlineAsync("/auth/email/verify", new JsonObject { ["email"] = email, ["code"] = code },
            pkce, state, nonce, installId, deviceName, cancellationToken);

    public Task<NativeOAuthAuthorization> SignInWithPasswordAsync(
        string email, string password, PkcePair pkce, string state, string nonce, string installId, string deviceName,
        CancellationToken cancellationToken) =>
        AuthorizeInlineAsync("/auth/password", new JsonObject { ["email"] = email, ["password"] = password },
            pkce, state, nonce, installId, deviceName, cancellationToken);

    public Task<NativeOAuthAuthorization> VerifyPhoneCodeAsync(
        string phone, string code, PkcePair pkce, string state, string nonce, string installId, string deviceName,
        CancellationToken cancellationToken) =>
        AuthorizeInlineAsync("/auth/phone/verify", new JsonObject { ["phone"] = phone, ["code"] = code },
            pkce, state, nonce, installId, deviceName, cancellationToken);

    /// <summary>
    /// Signed-in routes pass the access token to SendAsync; the OAuth and inline sign-in routes
    /// pass null.
    /// </summary>
    public Task MarkFirstFrameAsync(string accessToken, string installId, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, "/me/first-frame", new JsonObject
        {
            ["install_id"] = installId,
            ["platform"] = _platform
        }, accessToken, cancellationToken);

    public Task ClaimProGiftAsync(string accessToken, string installId, CancellationToken cancellationToken) =>
        SendAsync(HttpMethod.Post, "/me/gift/claim", new JsonObject
        {
            ["install_id"] = installId,
            ["platform"] = _platform
        }, accessToken, cancellationToken);

    /// <summary>
    /// claimed and already_claimed are true only when the answer holds JSON true. A missing field
    /// or any other value reads as false, and missing or non-string timestamps come back null.
    /// </summary>
    public async Task<TrialClaimResult> ClaimTrialAsync(
        string accessToken, string installId, string idempotencyKey, CancellationToken cancellationToken)
    {
        var body = await SendAsync(HttpMethod.Post, "/me/trial/claim", new JsonObject
        {
            ["install_id"] = installId,
            ["platform"] = _platform,
            ["idempotency_key"] = idempotencyKey
        }, accessToken, cancellationToken).ConfigureAwait(false);
        var root = body.RootElement;
        return new TrialClaimResult(
            Bool(root, "claimed"),
            Bool(root, "already_claimed"),
            Text(root, "started_at"),
            Text(root, "expires_at"));
    }

    /// <summary>
    /// The caller's credentials object gets the shared fields added in place before it is posted,
    /// which is why each public entry point passes a freshly built object.
    /// </summary>
    private async Task<NativeOAuthAuthorization> AuthorizeInlineAsync(
        string route, JsonObject credentials, PkcePair pkce, string state, string nonce, string installId,
        string deviceName, CancellationToken cancellationToken)
    {
        credentials["client_id"] = _clientId;
        credentials["redirect_uri"] = _redirectUri;
        credentials["code_challenge"] = pkce.Challenge;
        credentials["code_challenge_method"] = "S256";
        credentials["state"] = state;
        credentials["nonce"] = nonce;
        credentials["platform"] = _platform;
        credentials["install_id"] = installId;
        credentials["device_name"] = deviceName;
        credentials["region"] = AccountEndpoint.ExpectedLeaseRegion;
        var body = await SendAsync(HttpMethod.Post, route, credentials, null, cancellationToken).ConfigureAwait(false);
        var root = body.RootElement;
        // A success answer without a string code is turned into an invalid-request error rather
        // than returned. A missing state becomes the empty string.
        var code = Text(root, "code");
        if (string.IsNullOrEmpty(code))
        {
            throw new AccountException(AccountErrorKind.InvalidRequest, "INVALID_REQUEST", "authorization response did not contain a code");
        }
        return new NativeOAuthAuthorization(
            code,
            Text(root, "state") ?? "",
            Text(root, "iss"),
            Text(root, "home_region"),
            Text(root, "account_id"));
    }

    private static OAuthTokenResponse ReadToken(JsonDocument body)
    {
        var root = body.RootElement;
        // expires_in counts only as a JSON number that fits an Int32. For example, 3600 gives
        // 3600, while 3600.5 or a quoted "3600" gives null.
        int? expiresIn = root.TryGetProperty("expires_in", out var expires) && expires.ValueKind == JsonValueKind.Number &&
            expires.TryGetInt32(out var seconds) ? seconds : null;
        return new OAuthTokenResponse(
            Text(root, "access_token"),
            Text(root, "refresh_token"),
            Text(root, "id_token"),
            expiresIn,
            Text(root, "account_id"));
    }

    private Uri Route(string path) => new(AccountEndpoint.ApiBaseUri.AbsoluteUri.TrimEnd('/') + path);

    private async Task<JsonDocument> SendAsync(
        HttpMethod method, string route, JsonObject payload, string? accessToken, CancellationToken cancellationToken)
    {
        // A new HttpClient is created per request. With an injected handler, disposeHandler false
        // keeps that handler usable for later requests after this client is disposed.
        using var http = _handler is null
            ? new HttpClient { Timeout = RequestTimeout }
            : new HttpClient(_handler, disposeHandler: false) { Timeout = RequestTimeout };
        using var request = new HttpRequestMessage(method, Route(route))
        {
            Content = new StringContent(payload.ToJsonString(), Encoding.UTF8, "application/json")
        };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        BearerRequestAuthenticator.Apply(request, accessToken);
        // Passing a lambda lets ReadAnswerAsync wrap the send itself inside its exception mapping.
        return await ReadAnswerAsync(() => http.SendAsync(request, cancellationToken), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends through <paramref name="send"/> and reads the account service's answer: a transport failure
    /// is a Network error, a non-success answer the server's own error, and a body that is not JSON an
    /// INVALID_RESPONSE server error.
    /// </summary>
    internal static async Task<JsonDocument> ReadAnswerAsync(Func<Task<HttpResponseMessage>> send, CancellationToken cancellationToken)
    {
        HttpResponseMessage response;
        string text;
        try
        {
            // A failed send or body read is mapped here, before any status check, since there is
            // no answer to inspect.
            response = await send().ConfigureAwait(false);
            text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException)
        {
            throw AccountException.FromCode("NETWORK", null);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // A TaskCanceledException without caller cancellation comes from the HttpClient
            // timeout and is reported as NETWORK. When the caller's token is cancelled, the
            // exception propagates unchanged.
            throw AccountException.FromCode("NETWORK", null);
        }
        // The body text has already been read, so the response can be disposed here whether or not
        // it succeeded.
        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw AccountException.FromResponse(text, (int)response.StatusCode);
            }
        }
        try
        {
            // An empty or whitespace body parses as an empty object, so routes that answer with no
            // content still succeed and Text lookups return null.
            return JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
        }
        catch (JsonException)
        {
            throw new AccountException(AccountErrorKind.ServerError, "INVALID_RESPONSE", "account response is not JSON");
        }
    }

    /// <summary>
    /// Returns null for a missing property, a non-string value, or a root that is not an object.
    /// </summary>
    internal static string? Text(JsonElement root, string name) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    private static bool Bool(JsonElement root, string name) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.True;
}

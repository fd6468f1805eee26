using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

/// <summary>
/// The account service client for the profile, avatar, membership plans, policy and summary, trial,
/// purchase quotes and intents, hardware claims and referral. Requests go to the account authority
/// (the callers hand it in and <see cref="Reconfigure"/> it) under the REST namespace the
/// neighbouring clients use; the signed-in routes carry the session's bearer. A non-success answer
/// becomes the server's <see cref="AccountException"/> from its error code, a transport failure a
/// Network one, and an answer of the wrong shape an INVALID_RESPONSE server error. Nothing is
/// granted here: what the server answers is checked again by the callers.
/// </summary>
public sealed class AccountProfileClient
{
    /// <summary>The REST namespace EntitlementSync and TrialFlow append to a bare base URL.</summary>
    private const string RestPath = "/wp-json/pririlia/v1";
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    private readonly HttpMessageHandler? _handler;
    private string _baseUrl;

    public AccountProfileClient(AccountEndpoint endpoint, HttpMessageHandler? handler = null)
    {
        _baseUrl = endpoint.ApiBaseUri.GetLeftPart(UriPartial.Authority);
        _handler = handler;
    }

    public void Reconfigure(string baseUrl) => _baseUrl = baseUrl;

    public async Task<AccountProfile> GetProfileAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        ReadProfile(await SendAsync(HttpMethod.Get, "/me/profile", null, tokens, null, cancellationToken).ConfigureAwait(false));

    public async Task<AccountProfile> UpdateAvatarAsync(byte[] imageBytes, IAccessTokenProvider tokens, CancellationToken cancellationToken)
    {
        // An empty, oversized or non-image upload is refused here, before any request.
        AvatarImageContract.Validate(imageBytes);
        var mediaType = imageBytes[0] == 0xFF ? "image/jpeg" : imageBytes[0] == 0x89 ? "image/png" : "image/webp";
        HttpContent Upload()
        {
            var file = new ByteArrayContent(imageBytes);
            file.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
            return new MultipartFormDataContent { { file, "avatar", "avatar" } };
        }
        return ReadProfile(await SendAsync(HttpMethod.Post, "/me/avatar", Upload, tokens, null, cancellationToken).ConfigureAwait(false));
    }

    public async Task<AccountProfile> ResetAvatarAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        ReadProfile(await SendAsync(HttpMethod.Delete, "/me/avatar", null, tokens, null, cancellationToken).ConfigureAwait(false));

    public async Task<AccountProfile> SelectAvatarPresetAsync(string presetId, IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        ReadProfile(await SendAsync(HttpMethod.Post, "/me/avatar/preset",
            Json(new JsonObject { ["preset_id"] = presetId }), tokens, null, cancellationToken).ConfigureAwait(false));

    public async Task<IReadOnlyList<AvatarPreset>> GetAvatarPresetsAsync(CancellationToken cancellationToken)
    {
        using var body = await SendAsync(HttpMethod.Get, "/avatar/presets", null, null, null, cancellationToken).ConfigureAwait(false);
        return Read(body, root => root.Deserialize<AvatarPresetResponse>()!.Items);
    }

    public async Task<MembershipSummary> GetMembershipSummaryAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken, bool verifiedLease)
    {
        using var body = await SendAsync(HttpMethod.Get, "/me/membership" + (verifiedLease ? "?verified_lease=true" : ""),
            null, tokens, null, cancellationToken).ConfigureAwait(false);
        return Read(body, root => root.Deserialize<MembershipSummary>()!);
    }

    public async Task<IReadOnlyList<ProPlanOption>> GetMembershipPlansAsync(AccountRegion region, CancellationToken cancellationToken, bool windowsOnly)
    {
        var route = "/membership/plans?region=" + (region == AccountRegion.Cn ? "cn" : "global") + (windowsOnly ? "&platform=windows" : "");
        using var body = await SendAsync(HttpMethod.Get, route, null, null, null, cancellationToken).ConfigureAwait(false);
        return Read(body, root =>
        {
            var catalog = root.Deserialize<MembershipPlanCatalogResponse>()!;
            var trial = catalog.TrialPolicy.ValueKind == JsonValueKind.Object ? ReadTrialPolicy(catalog.TrialPolicy) : null;
            return catalog.Plans.Select(plan => new ProPlanOption(
                plan.Id, plan.BillingPeriod, plan.Currency + " " + plan.Amount, plan.Currency + " " + plan.RegularAmount,
                plan.LimitedDiscountPercent, plan.CycleSavingsPercent, plan.Recommended,
                CheckoutAvailable: plan.CheckoutAvailable,
                RegistrationTrialPolicy: trial,
                Tier: plan.Tier ?? "pro",
                MembershipSchema: catalog.SchemaVersion == 2 ? 2 : 1,
                PolicySha256: catalog.PolicySha256,
                PolicyRevision: catalog.PolicyRevision > 0 ? catalog.PolicyRevision : null,
                Currency: plan.Currency,
                AmountMinor: decimal.TryParse(plan.Amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)
                    ? (int)(amount * 100) : null,
                PriceSource: plan.PriceSource,
                PriceRevision: plan.PriceRevision,
                PriceSha256: plan.PriceSha256,
                PricebookRevision: catalog.PricebookRevision,
                PricebookSha256: catalog.PricebookSha256)).ToArray();
        });
    }

    public async Task<WindowsPublishedMembershipPolicy> GetPublishedMembershipPolicyAsync(CancellationToken cancellationToken)
    {
        using var body = await SendAsync(HttpMethod.Get, "/membership/policy?platform=windows", null, null, null, cancellationToken).ConfigureAwait(false);
        return Read(body, WindowsPublishedMembershipPolicy.Decode);
    }

    public async Task<RegistrationTrialPolicy> GetTrialPolicyAsync(CancellationToken cancellationToken)
    {
        using var body = await SendAsync(HttpMethod.Get, "/membership/trial-policy", null, null, null, cancellationToken).ConfigureAwait(false);
        return Read(body, ReadTrialPolicy);
    }

    public async Task<AccountTrialStatus> GetTrialStatusAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken)
    {
        using var body = await SendAsync(HttpMethod.Get, "/me/gift", null, tokens, null, cancellationToken).ConfigureAwait(false);
        return Read(body, AccountTrialStatus.Decode);
    }

    public async Task<MembershipPurchaseQuote> GetMembershipPurchaseQuoteAsync(string planId, IAccessTokenProvider tokens, CancellationToken cancellationToken)
    {
        using var body = await SendAsync(HttpMethod.Post, "/me/membership/quote",
            Json(new JsonObject { ["plan_id"] = planId, ["platform"] = "windows" }), tokens, null, cancellationToken).ConfigureAwait(false);
        return Read(body, root => root.Deserialize<MembershipPurchaseQuote>()!);
    }

    /// <summary>
    /// <paramref name="reservationSave"/> runs before the request is sent, so the attempt (with its
    /// idempotency key) is on disk for a resume; if it throws, nothing is sent.
    /// </summary>
    public async Task<PurchaseIntentCreation> CreatePurchaseIntentAsync(
        string planId,
        IAccessTokenProvider tokens,
        string returnNonce,
        string idempotencyKey,
        string platform,
        CancellationToken cancellationToken,
        string quoteId,
        Action reservationSave)
    {
        reservationSave();
        using var body = await SendAsync(HttpMethod.Post, "/me/purchase-intents", Json(new JsonObject
        {
            ["plan_id"] = planId,
            ["return_nonce"] = returnNonce,
            ["idempotency_key"] = idempotencyKey,
            ["platform"] = platform,
            ["quote_id"] = quoteId
        }), tokens, null, cancellationToken).ConfigureAwait(false);
        var created = Read(body, root => root.Deserialize<PurchaseIntentCreationResponse>()!);
        if (!created.Ok || string.IsNullOrEmpty(created.IntentId) ||
            !Uri.TryCreate(created.CheckoutUrl, UriKind.Absolute, out var checkout) || checkout.Scheme != Uri.UriSchemeHttps ||
            !DateTimeOffset.TryParse(created.ExpiresAt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var expiresAt))
        {
            throw new AccountException(AccountErrorKind.InvalidRequest, "INVALID_PURCHASE_INTENT", "purchase intent response is incomplete");
        }
        return new PurchaseIntentCreation(created.IntentId, checkout, expiresAt, created.PollAfterMilliseconds ?? 1500,
            created.IntentTraceId, created.RequestTraceId);
    }

    public async Task<PurchaseIntentStatus> GetPurchaseIntentStatusAsync(string intentId, IAccessTokenProvider tokens, CancellationToken cancellationToken)
    {
        using var body = await SendAsync(HttpMethod.Get, "/me/purchase-intents/" + Uri.EscapeDataString(intentId),
            null, tokens, null, cancellationToken).ConfigureAwait(false);
        var status = Read(body, root => root.Deserialize<PurchaseIntentStatusResponse>()!);
        if (!status.Ok || !PurchaseIntentStatus.TryParseState(status.Status ?? status.Phase, out var state))
        {
            throw new AccountException(AccountErrorKind.InvalidRequest, "INVALID_PURCHASE_INTENT", "purchase status response is incomplete");
        }
        DateTimeOffset? expiresAt = DateTimeOffset.TryParse(status.ExpiresAt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var expires)
            ? expires : null;
        return new PurchaseIntentStatus(status.IntentId!, status.AccountId!, status.Region!, status.PlanId!, status.Platform!,
            status.Environment!, state, status.TransactionId!, status.TransactionStatus!, expiresAt, status.PollAfterMilliseconds,
            status.RequestTraceId!, status.IntentTraceId!, status.Provider!, status.EntitlementReceipt!);
    }

    public async Task<HardwareClaimReceipt> ClaimHardwareMembershipAsync(string code, string accessToken, CancellationToken cancellationToken)
    {
        using var body = await SendAsync(HttpMethod.Post, "/me/hardware/claim",
            Json(new JsonObject { ["code"] = code, ["platform"] = "windows" }), null, accessToken, cancellationToken).ConfigureAwait(false);
        return Read(body, root => new HardwareClaimReceipt(
            Text(root, "account_id") ?? throw new JsonException("account_id"),
            Text(root, "grant_id")!,
            root.TryGetProperty("already_claimed", out var already) && already.ValueKind == JsonValueKind.True,
            DateTimeOffset.TryParse(Text(root, "effective_pro_until"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var until)
                ? until : null));
    }

    /// <summary>The campaign's enabled flag; null when the config cannot be read, which keeps the referral entry closed.</summary>
    public async Task<bool?> GetCaptureReferralConfigAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var body = await SendAsync(HttpMethod.Get, "/referral/config", null, null, null, cancellationToken).ConfigureAwait(false);
            var root = body.RootElement;
            return root.ValueKind == JsonValueKind.Object && root.TryGetProperty("campaign", out var campaign) &&
                campaign.ValueKind == JsonValueKind.Object && campaign.TryGetProperty("enabled", out var enabled) &&
                enabled.ValueKind is JsonValueKind.True or JsonValueKind.False
                    ? enabled.GetBoolean() : null;
        }
        catch (AccountException)
        {
            return null;
        }
    }

    public async Task<CaptureReferralSummary?> GetMyCaptureReferralAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken)
    {
        using var body = await SendAsync(HttpMethod.Get, "/me/referral", null, tokens, null, cancellationToken).ConfigureAwait(false);
        return CaptureReferralSummary.Decode(body.RootElement);
    }

    private static AccountProfile ReadProfile(JsonDocument body)
    {
        using (body) return Read(body, root => root.Deserialize<AccountProfile>()!);
    }

    private static RegistrationTrialPolicy ReadTrialPolicy(JsonElement root) => new(
        root.GetProperty("enabled").GetBoolean(),
        root.GetProperty("days").GetInt32(),
        Text(root, "revision") ?? "",
        Text(root, "start_event") ?? "registration");

    private static Func<HttpContent> Json(JsonObject payload)
    {
        var text = payload.ToJsonString();
        return () => new StringContent(text, Encoding.UTF8, "application/json");
    }

    /// <summary>An answer that does not have the shape its reader expects is a server error.</summary>
    private static T Read<T>(JsonDocument body, Func<JsonElement, T> read)
    {
        try
        {
            return read(body.RootElement) ?? throw new JsonException("empty");
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            throw new AccountException(AccountErrorKind.ServerError, "INVALID_RESPONSE", "account response has an unexpected shape");
        }
    }

    /// <summary>
    /// One request to the account service. Routes with a token provider go through
    /// <see cref="BearerRequestAuthenticator.SendWithSingleRetryAsync"/> (one retry after a 401 when
    /// the provider can refresh); a bare token is applied as is; without either the request is
    /// anonymous.
    /// </summary>
    private async Task<JsonDocument> SendAsync(
        HttpMethod method, string route, Func<HttpContent>? content, IAccessTokenProvider? tokens, string? accessToken,
        CancellationToken cancellationToken)
    {
        using var http = _handler is null
            ? new HttpClient { Timeout = RequestTimeout }
            : new HttpClient(_handler, disposeHandler: false) { Timeout = RequestTimeout };
        var uri = new Uri(_baseUrl.TrimEnd('/') + RestPath + route);
        HttpRequestMessage Request()
        {
            var request = new HttpRequestMessage(method, uri) { Content = content?.Invoke() };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (tokens is null) BearerRequestAuthenticator.Apply(request, accessToken);
            return request;
        }
        HttpResponseMessage response;
        string text;
        try
        {
            if (tokens is null)
            {
                using var request = Request();
                response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                response = await BearerRequestAuthenticator.SendWithSingleRetryAsync(http, Request, tokens, cancellationToken).ConfigureAwait(false);
            }
            text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (HttpRequestException)
        {
            throw AccountException.FromCode("NETWORK", null);
        }
        catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            throw AccountException.FromCode("NETWORK", null);
        }
        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw AccountException.FromResponse(text, (int)response.StatusCode);
            }
        }
        try
        {
            return JsonDocument.Parse(string.IsNullOrWhiteSpace(text) ? "{}" : text);
        }
        catch (JsonException)
        {
            throw new AccountException(AccountErrorKind.ServerError, "INVALID_RESPONSE", "account response is not JSON");
        }
    }

    private static string? Text(JsonElement root, string name) =>
        root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out var value) &&
        value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}

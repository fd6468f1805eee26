/*
 * Models a checkout "flight": a record that ties a purchase attempt to the account, plan, signed
 * intent, return nonce, API endpoint and environment that were active when checkout started, along
 * with the results of creating a checkout. MatchesCurrent checks that a stored flight still
 * applies to the current account, endpoint and environment, and that it is within its time window.
 * Matches adds a check that a completion callback's intent and nonce equal the stored ones.
 * BoundTo attaches a transaction id to a flight once, returning a copy. The static validators
 * define the accepted formats for transaction ids, plan ids and HTTPS URLs, and ConstantTimeEquals
 * compares secret values.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

/// <summary>
/// Exact cross-installation handoff bound to the account, plan, signed intent, endpoint,
/// return nonce, and entitlement environment that were active when checkout started.
/// </summary>
public sealed record PurchaseFlight
{
    /// <summary>
    /// Null until BoundTo attaches an id. When present it must pass IsValidTransactionId for
    /// MatchesCurrent to succeed.
    /// </summary>
    [JsonPropertyName("transaction_id")] public string? TransactionId { get; init; }
    [JsonPropertyName("intent_id")] public string IntentId { get; init; }
    [JsonPropertyName("return_nonce")] public string ReturnNonce { get; init; }
    [JsonPropertyName("account_id")] public string AccountId { get; init; }
    [JsonPropertyName("plan_id")] public string PlanId { get; init; }
    [JsonPropertyName("endpoint_authority")] public string EndpointAuthority { get; init; }
    [JsonPropertyName("environment")] public string Environment { get; init; }
    /// <summary>
    /// End of the checkout window. LocalRecoveryDeadline is this value plus
    /// PurchaseFlightPolicy.StatusRecoveryWindow.
    /// </summary>
    [JsonPropertyName("expires_at")] public DateTimeOffset ExpiresAt { get; init; }

    /// <summary>
    /// These alias properties are JsonIgnore, so each value is serialized only once, under its
    /// snake_case name.
    /// </summary>
    [JsonIgnore] public string? TransactionID => TransactionId;
    [JsonIgnore] public string IntentID => IntentId;
    [JsonIgnore] public string AccountID => AccountId;
    [JsonIgnore] public string PlanID => PlanId;

    /// <summary>
    /// Deserialization binds the JSON properties to these parameters by name, so each parameter
    /// name must keep matching its property.
    /// </summary>
    [JsonConstructor]
    public PurchaseFlight(
        string? transactionId,
        string intentId,
        string returnNonce,
        string accountId,
        string planId,
        string endpointAuthority,
        string environment,
        DateTimeOffset expiresAt)
    {
        TransactionId = transactionId;
        IntentId = intentId;
        ReturnNonce = returnNonce;
        AccountId = accountId;
        PlanId = planId;
        EndpointAuthority = endpointAuthority;
        Environment = environment;
        ExpiresAt = expiresAt;
    }

    /// <summary>
    /// Same fields, but the transaction id comes last and is optional, so an unbound flight can be
    /// created without passing null first.
    /// </summary>
    public PurchaseFlight(
        string intentId,
        string returnNonce,
        string accountId,
        string planId,
        string endpointAuthority,
        string environment,
        DateTimeOffset expiresAt,
        string? transactionId = null)
        : this(transactionId, intentId, returnNonce, accountId, planId, endpointAuthority, environment, expiresAt)
    {
    }

    public DateTimeOffset LocalRecoveryDeadline => ExpiresAt + PurchaseFlightPolicy.StatusRecoveryWindow;

    public bool IsWithinStatusRecoveryWindow(DateTimeOffset? now = null)
    {
        // If now is given, the check uses that fixed instant; otherwise it uses the current UTC
        // time. The comparison is strict, so the deadline instant itself is already outside.
        DateTimeOffset checkedAt = now ?? DateTimeOffset.UtcNow;
        return checkedAt < LocalRecoveryDeadline;
    }

    public bool IsWithinCheckoutWindow(DateTimeOffset? now = null)
    {
        DateTimeOffset checkedAt = now ?? DateTimeOffset.UtcNow;
        return checkedAt < ExpiresAt;
    }

    public PurchaseFlight? BoundTo(string transactionId)
    {
        // A malformed id gives null rather than an unchanged flight, so callers must treat null as
        // rejection.
        if (!IsValidTransactionId(transactionId)) return null;
        // A flight already bound to a different id is refused. Rebinding the same id succeeds and
        // yields an equal copy, so repeated binding is harmless.
        if (TransactionId is not null && !ConstantTimeEquals(TransactionId, transactionId)) return null;
        return this with { TransactionId = transactionId };
    }

    public PurchaseFlight? BoundToTransaction(string transactionId) => BoundTo(transactionId);

    public bool Matches(
        SelvoNor.CoreLogic.PurchaseCompletionCallback callback,
        string? currentAccountId,
        AccountEndpoint endpoint,
        string environment,
        DateTimeOffset? now = null)
    {
        // The cheaper context checks run first, and short-circuiting means the secret comparisons
        // happen only if they pass.
        ArgumentNullException.ThrowIfNull(callback);
        return MatchesCurrent(currentAccountId, endpoint, environment, now)
               && ConstantTimeEquals(IntentId, callback.IntentId)
               && ConstantTimeEquals(ReturnNonce, callback.ReturnNonce);
    }

    public bool MatchesCurrent(
        string? currentAccountId,
        AccountEndpoint endpoint,
        string environment,
        DateTimeOffset? now = null)
    {
        ArgumentNullException.ThrowIfNull(endpoint);
        DateTimeOffset checkedAt = now ?? DateTimeOffset.UtcNow;
        // The time test passes while now is before whichever is later, ExpiresAt or
        // LocalRecoveryDeadline. The stored environment must be exactly "production" or "sandbox".
        bool active = (checkedAt < ExpiresAt || checkedAt < LocalRecoveryDeadline)
               && CanonicalAccountId.IsValid(AccountId)
               && CanonicalAccountId.IsValid(currentAccountId)
               && ConstantTimeEquals(AccountId, currentAccountId)
               && EndpointMatches(endpoint.ApiBaseUri, EndpointAuthority)
               && Environment is "production" or "sandbox";
        // The caller's environment is compared ordinally, so a difference in case fails. After
        // that, each stored field is re-validated in case it came from altered storage.
        return active
               && string.Equals(Environment, environment, StringComparison.Ordinal)
               && SelvoNor.CoreLogic.PurchaseCompletionActivation.IsValidIntentId(IntentId)
               && SelvoNor.CoreLogic.PurchaseCompletionActivation.IsValidReturnNonce(ReturnNonce)
               && IsValidPlanId(PlanId)
               && (TransactionId is null || IsValidTransactionId(TransactionId));
    }

    /// <summary>
    /// Accepted forms: "txn_" plus 26 lowercase letters or digits (30 chars total); "woo_" plus 1
    /// to 20 digits with no leading zero, so "woo_0" fails; or "cnwoo_" plus 32 lowercase hex
    /// digits (38 chars total).
    /// </summary>
    public static bool IsValidTransactionId(string? value)
        => value is not null && (
               (value.Length == 30 && value.StartsWith("txn_", StringComparison.Ordinal)
                && value[4..].All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9')) ||
               (value.Length is >= 5 and <= 24 && value.StartsWith("woo_", StringComparison.Ordinal)
                && value[4] is >= '1' and <= '9'
                && value[4..].All(c => c is >= '0' and <= '9')) ||
               (value.Length == 38 && value.StartsWith("cnwoo_", StringComparison.Ordinal)
                && value[6..].All(c => c is >= 'a' and <= 'f' or >= '0' and <= '9')));

    /// <summary>
    /// Whether the value is a valid store-issued (<c>woo_</c> or <c>cnwoo_</c>) transaction
    /// identifier rather than a local <c>txn_</c> identifier.
    /// </summary>
    public static bool IsWooTransactionId(string? value)
        => value is not null && (
               value.StartsWith("woo_", StringComparison.Ordinal) && IsValidTransactionId(value) ||
               value.StartsWith("cnwoo_", StringComparison.Ordinal) && IsValidTransactionId(value));

    /// <summary>
    /// Accepts 1 to 128 ASCII letters, digits, '-', '.' or '_'. Null, empty and non-ASCII values
    /// fail.
    /// </summary>
    public static bool IsValidPlanId(string? value)
        => value is { Length: >= 1 and <= 128 }
           && value.All(static c => c is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '0' and <= '9') or '-' or '.' or '_');

    /// <summary>
    /// Requires an absolute HTTPS URI on the default port, with no user info, query or fragment. A
    /// path is allowed.
    /// </summary>
    public static bool IsValidEndpoint(Uri? endpoint)
        => endpoint is { IsAbsoluteUri: true }
           && endpoint.Scheme == Uri.UriSchemeHttps
           && string.IsNullOrEmpty(endpoint.UserInfo)
           && endpoint.IsDefaultPort
           && string.IsNullOrEmpty(endpoint.Query)
           && string.IsNullOrEmpty(endpoint.Fragment)
           && !string.IsNullOrWhiteSpace(endpoint.Host);

    /// <summary>
    /// Same rules as IsValidEndpoint, except that a query string is permitted.
    /// </summary>
    public static bool IsValidCheckoutUrl(Uri? checkoutUrl)
        => checkoutUrl is { IsAbsoluteUri: true }
           && checkoutUrl.Scheme == Uri.UriSchemeHttps
           && string.IsNullOrEmpty(checkoutUrl.UserInfo)
           && checkoutUrl.IsDefaultPort
           && string.IsNullOrEmpty(checkoutUrl.Fragment)
           && !string.IsNullOrWhiteSpace(checkoutUrl.Host);

    /// <summary>
    /// Both sides must pass IsValidEndpoint. They are then compared as full absolute URIs, ignoring
    /// case and any trailing slashes, so a base path that differs only by a final '/' still
    /// matches.
    /// </summary>
    public static bool EndpointMatches(Uri? endpoint, string? storedAuthority)
        => IsValidEndpoint(endpoint)
           && Uri.TryCreate(storedAuthority, UriKind.Absolute, out Uri? storedEndpoint)
           && IsValidEndpoint(storedEndpoint)
           && string.Equals(endpoint!.AbsoluteUri.TrimEnd('/'), storedEndpoint.AbsoluteUri.TrimEnd('/'),
               StringComparison.OrdinalIgnoreCase);

    /// <summary>Compare bearer material without leaking byte-position timing.</summary>
    public static bool ConstantTimeEquals(string? left, string? right)
    {
        // Two nulls count as equal; a single null does not.
        if (left is null || right is null) return left == right;
        byte[] a = Encoding.UTF8.GetBytes(left);
        byte[] b = Encoding.UTF8.GetBytes(right);
        // Unequal lengths return false straight away, so only the byte contents are compared in
        // fixed time.
        return a.Length == b.Length && CryptographicOperations.FixedTimeEquals(a, b);
    }
}

/// <summary>
/// Pairs a flight with the HTTPS checkout URL to open and a delay in milliseconds before the first
/// status poll.
/// </summary>
public sealed record PurchaseCheckout(
    PurchaseFlight Flight,
    Uri Url,
    int PollAfterMilliseconds)
{
    /// <summary>
    /// URL, IntentID and CheckoutURL are aliases that return the same values as their Pascal-case
    /// counterparts.
    /// </summary>
    public Uri URL => Url;
}

/// <summary>
/// Signed account-bound checkout creation response returned by the server.
/// </summary>
public sealed record PurchaseIntentCreation(
    string IntentId,
    Uri CheckoutUrl,
    DateTimeOffset ExpiresAt,
    int PollAfterMilliseconds,
    string? TraceId = null,
    string? RequestId = null)
{
    public string IntentID => IntentId;
    public Uri CheckoutURL => CheckoutUrl;
}

/*
 * Defines the locally stored record of a checkout submission attempt, along with the possible
 * outcomes of reading the store for checkout. IsStructurallyValid checks an attempt on its own:
 * the key format, the identifiers, the environment, the endpoint, the creation-time window and the
 * internal arithmetic of the embedded quote. MatchesCurrentOwner builds on that check with
 * account, endpoint, environment and region comparisons. MatchesNewQuote adds three more
 * conditions: the same plan, a new quote that passes validation, and serialized quotes that are
 * identical byte for byte. PurchaseFlightRead lets callers tell apart four results: nothing
 * stored, unreadable data, a saved flight, or a pending creation attempt.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security;
using System.Text.Json;
using System.Text.Json.Serialization;
using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

/// <summary>
/// The local record of one membership-checkout submission attempt.
/// </summary>
public sealed record PurchaseCreationAttempt(
    [property: JsonPropertyName("idempotency_key")] string IdempotencyKey,
    [property: JsonPropertyName("return_nonce")] string ReturnNonce,
    [property: JsonPropertyName("account_id")] string AccountId,
    [property: JsonPropertyName("plan_id")] string PlanId,
    [property: JsonPropertyName("endpoint_authority")] string EndpointAuthority,
    [property: JsonPropertyName("environment")] string Environment,
    [property: JsonPropertyName("quote")] MembershipPurchaseQuote Quote,
    [property: JsonPropertyName("created_at")] DateTimeOffset CreatedAt)
{
    /// <summary>
    /// The attempt stays recoverable for the policy's server retention period after CreatedAt, and
    /// IsStructurallyValid rejects it once now reaches this deadline.
    /// </summary>
    public DateTimeOffset RecoveryDeadline => CreatedAt + PurchaseFlightPolicy.ServerRetention;

    /// <summary>
    /// The key must parse as a hyphenated GUID and format back to exactly the same string, so
    /// non-canonical spellings such as uppercase fail. CreatedAt may be up to 30 seconds ahead of
    /// now. For example, TargetMinor 1000 with CreditMinor 300 requires PayableMinor 700. The
    /// quote's lifetime may be at most 300 seconds, and CreatedAt must fall between 30 seconds
    /// before QuotedAt and ExpiresAt.
    /// </summary>
    public bool IsStructurallyValid(DateTimeOffset now)
        => Guid.TryParseExact(IdempotencyKey, "D", out var key) &&
           string.Equals(key.ToString("D"), IdempotencyKey, StringComparison.Ordinal) &&
           PurchaseCompletionActivation.IsValidReturnNonce(ReturnNonce) &&
           CanonicalAccountId.IsValid(AccountId) &&
           PurchaseFlight.IsValidPlanId(PlanId) &&
           Environment is "production" or "sandbox" &&
           Uri.TryCreate(EndpointAuthority, UriKind.Absolute, out var endpoint) &&
           PurchaseFlight.IsValidEndpoint(endpoint) &&
           CreatedAt <= now.AddSeconds(30) &&
           now < RecoveryDeadline &&
           Quote is {
               // This pattern pins the schema version and the Windows platform, and captures quote
               // fields so they can be compared with the attempt's own values. The cn region
               // requires CNY; global requires USD.
               SchemaVersion: 1,
               AccountId: var quoteAccountId,
               PlanId: var quotePlanId,
               Platform: "windows",
               Environment: var quoteEnvironment
           } &&
           MembershipPurchaseQuote.Match(Quote.QuoteId, @"uq_[a-f0-9]{32}") &&
           quoteAccountId == AccountId &&
           quotePlanId == PlanId &&
           Quote.Region is "global" or "cn" &&
           quoteEnvironment == Environment &&
           Quote.Currency == (Quote.Region == "cn" ? "CNY" : "USD") &&
           Quote.PolicyRevision >= 1 &&
           MembershipPurchaseQuote.Match(Quote.PolicySha256, @"[a-f0-9]{64}") &&
           Quote.TargetMinor is >= 1 and <= 1_000_000 &&
           Quote.CreditMinor >= 0 &&
           Quote.CreditMinor <= Quote.TargetMinor &&
           Quote.PayableMinor == Quote.TargetMinor - Quote.CreditMinor &&
           Quote.SourceDisposition == "preserve" &&
           Quote.Sources is not null &&
           Quote.Sources.Count <= 64 &&
           CommercialMembershipV2.Time(Quote.QuotedAt, out var quoted) &&
           CommercialMembershipV2.Time(Quote.ExpiresAt, out var expires) &&
           expires > quoted &&
           expires - quoted <= TimeSpan.FromSeconds(300) &&
           CreatedAt >= quoted.AddSeconds(-30) &&
           CreatedAt < expires;

    /// <summary>
    /// Full structural validation runs first, so an expired or malformed attempt never matches any
    /// owner. The quote's region must equal the endpoint's expected lease region.
    /// </summary>
    public bool MatchesCurrentOwner(
        string accountId,
        AccountEndpoint endpoint,
        string environment,
        DateTimeOffset now)
        => IsStructurallyValid(now) &&
           CanonicalAccountId.IsValid(accountId) &&
           PurchaseFlight.ConstantTimeEquals(AccountId, accountId) &&
           PurchaseFlight.EndpointMatches(endpoint.ApiBaseUri, EndpointAuthority) &&
           string.Equals(Environment, environment, StringComparison.Ordinal) &&
           string.Equals(Quote.Region, endpoint.ExpectedLeaseRegion, StringComparison.Ordinal);

    public bool MatchesNewQuote(
        MembershipPurchaseQuote quote,
        ProPlanOption plan,
        string accountId,
        AccountEndpoint endpoint,
        string environment,
        DateTimeOffset now)
    {
        if (!MatchesCurrentOwner(accountId, endpoint, environment, now) ||
            PlanId != plan.Id ||
            !quote.IsValid(accountId, plan, endpoint.ExpectedLeaseRegion, environment, now))
        {
            return false;
        }
        // Serializing both quotes and comparing the bytes turns any field difference, including
        // differences in Sources, into a mismatch. The length check returns false early when the
        // sizes differ.
        var expected = JsonSerializer.SerializeToUtf8Bytes(Quote);
        var actual = JsonSerializer.SerializeToUtf8Bytes(quote);
        return expected.Length == actual.Length &&
               CryptographicOperations.FixedTimeEquals(expected, actual);
    }
}

/// <summary>
/// Outcomes of ReadForCheckout; callers pattern-match on these nested records.
/// </summary>
public abstract record PurchaseFlightRead
{
    public sealed record Absent : PurchaseFlightRead;
    public sealed record Unreadable : PurchaseFlightRead;
    public sealed record Present(PurchaseFlight Flight) : PurchaseFlightRead;
    public sealed record CreationPending(PurchaseCreationAttempt Attempt) : PurchaseFlightRead;
}

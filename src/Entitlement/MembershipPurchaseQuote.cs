/*
 * Checks a membership purchase quote, read from snake_case JSON with most fields required, against
 * the caller's account, region, environment, clock and a catalog plan option, and formats its
 * amounts. IsValid rejects on any field, format or time-window rule, then calls MatchesCatalog,
 * then walks Sources and requires their credited amounts to sum exactly to CreditMinor. Match
 * anchors every pattern to the whole string, and ExpectedBenefit maps plan id shapes to benefit
 * names. The caller supplies the current time, so results are repeatable for a fixed clock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace SelvoNor.Entitlement;

public sealed record MembershipPurchaseQuote
{
    [JsonRequired, JsonPropertyName("schema_version")] public int SchemaVersion { get; init; }
    [JsonRequired, JsonPropertyName("quote_id")] public string QuoteId { get; init; } = "";
    [JsonRequired, JsonPropertyName("account_id")] public string AccountId { get; init; } = "";
    [JsonRequired, JsonPropertyName("region")] public string Region { get; init; } = "";
    [JsonRequired, JsonPropertyName("platform")] public string Platform { get; init; } = "";
    [JsonRequired, JsonPropertyName("environment")] public string Environment { get; init; } = "";
    [JsonRequired, JsonPropertyName("plan_id")] public string PlanId { get; init; } = "";
    [JsonRequired, JsonPropertyName("currency")] public string Currency { get; init; } = "";
    [JsonRequired, JsonPropertyName("policy_revision")] public int PolicyRevision { get; init; }
    [JsonRequired, JsonPropertyName("policy_sha256")] public string PolicySha256 { get; init; } = "";
    [JsonPropertyName("pricebook_revision")] public int? PricebookRevision { get; init; }
    [JsonPropertyName("pricebook_sha256")] public string? PricebookSha256 { get; init; }
    [JsonRequired, JsonPropertyName("quoted_at")] public string QuotedAt { get; init; } = "";
    [JsonRequired, JsonPropertyName("expires_at")] public string ExpiresAt { get; init; } = "";
    /// <summary>
    /// Amounts are in minor units; IsValid requires PayableMinor to equal TargetMinor minus
    /// CreditMinor.
    /// </summary>
    [JsonRequired, JsonPropertyName("target_minor")] public int TargetMinor { get; init; }
    [JsonRequired, JsonPropertyName("credit_minor")] public int CreditMinor { get; init; }
    [JsonRequired, JsonPropertyName("payable_minor")] public int PayableMinor { get; init; }
    [JsonRequired, JsonPropertyName("source_disposition")] public string SourceDisposition { get; init; } = "";
    [JsonRequired, JsonPropertyName("sources")] public IReadOnlyList<MembershipQuoteSource> Sources { get; init; } = Array.Empty<MembershipQuoteSource>();
    /// <summary>
    /// The JSON names say "ultra" while the properties say Target; serialization follows the JSON
    /// names.
    /// </summary>
    [JsonRequired, JsonPropertyName("ultra_valid_from")] public string TargetValidFrom { get; init; } = "";
    [JsonRequired, JsonPropertyName("ultra_valid_until")] public string TargetValidUntil { get; init; } = "";

    /// <summary>
    /// Every region needs identity fields equal to the plan. For "cn", the plan's pricebook
    /// revision and hash must be set and agree with its price fields and with this quote's. For
    /// "global", all those fields must be null on both sides. Any other region returns false.
    /// </summary>
    public bool MatchesCatalog(ProPlanOption plan, string region)
        => plan.MembershipSchema == 2 && plan.CheckoutAvailable && plan.Id == PlanId && plan.Currency == Currency
           && plan.AmountMinor == TargetMinor && plan.PolicyRevision == PolicyRevision && plan.PolicySha256 == PolicySha256
           && (region == "cn"
               ? plan.PriceSource == "published_cn_pricebook" && plan.PricebookRevision is > 0 && plan.PricebookRevision == plan.PriceRevision
                 && plan.PricebookSha256 is not null && Match(plan.PricebookSha256, "[a-f0-9]{64}") && plan.PricebookSha256 == plan.PriceSha256
                 && PricebookRevision == plan.PricebookRevision && PricebookSha256 == plan.PricebookSha256
               : region == "global" && plan.PriceSource == "published_web_policy" && plan.PriceRevision is null && plan.PriceSha256 is null
                 && plan.PricebookRevision is null && plan.PricebookSha256 is null && PricebookRevision is null && PricebookSha256 is null);

    public bool IsValid(string accountId, ProPlanOption plan, string region, string environment, DateTimeOffset now)
    {
        // Example: TargetMinor 2999 and CreditMinor 1000 need PayableMinor 1999. QuotedAt may run
        // up to 30 seconds ahead of now, and a quote lives at most five minutes. A plan whose
        // benefit would be "capture.pro" or null fails here.
        bool invalid = SchemaVersion is not 1
            || !Match(QuoteId, "uq_[a-f0-9]{32}")
            || !CanonicalAccountId.IsValid(accountId)
            || AccountId != accountId
            || ExpectedBenefit(plan.Id) is not ("membership.pro.v2" or "membership.ultra.v2")
            || Region != region || Region is not ("global" or "cn")
            || Platform != "windows" || Environment != environment || Environment is not ("production" or "sandbox")
            || Currency != (Region == "cn" ? "CNY" : "USD") || PolicyRevision < 1 || !Match(PolicySha256, "[a-f0-9]{64}")
            || TargetMinor is < 1 or > 1000000 || CreditMinor < 0 || CreditMinor > TargetMinor
            || PayableMinor != TargetMinor - CreditMinor || SourceDisposition != "preserve"
            || Sources is null || Sources.Count > 64
            || !CommercialMembershipV2.Time(QuotedAt, out var quotedAt) || quotedAt > now.AddSeconds(30)
            || !CommercialMembershipV2.Time(ExpiresAt, out var expiresAt) || expiresAt <= now || expiresAt <= quotedAt || expiresAt - quotedAt > TimeSpan.FromMinutes(5)
            || !CommercialMembershipV2.Time(TargetValidFrom, out var targetFrom) || !CommercialMembershipV2.Time(TargetValidUntil, out var targetUntil) || targetUntil <= targetFrom || targetUntil <= now
            || !MatchesCatalog(plan, region);
        // Returning here guarantees Sources is non-null and has at most 64 entries before the
        // loop.
        if (invalid) return false;
        // Ordinal comparison makes ids differing only in letter case count as distinct; the regex
        // below already requires lowercase.
        var sourceIds = new HashSet<string>(StringComparer.Ordinal);
        long sourceTotal = 0;
        foreach (var source in Sources)
        {
            // Each source needs a lowercase hex GrantId in 8-4-4-4-12 form, seen once, with 1 ≤
            // Credited ≤ Available ≤ NetPaid ≤ 1000000, and a validity interval that is non-empty
            // and not yet over; one bad source rejects the whole quote.
            if (source is null || !Match(source.GrantId, "[a-f0-9]{8}-[a-f0-9]{4}-[a-f0-9]{4}-[a-f0-9]{4}-[a-f0-9]{12}") || !sourceIds.Add(source.GrantId) || source.NetPaidMinor is < 1 or > 1000000 || source.AvailableMinor < 1 || source.AvailableMinor > source.NetPaidMinor || source.CreditedMinor < 1 || source.CreditedMinor > source.AvailableMinor
               || !CommercialMembershipV2.Time(source.ValidFrom, out var from) || !CommercialMembershipV2.Time(source.ValidUntil, out var until) || until <= from || until <= now)
                return false;
            sourceTotal += source.CreditedMinor;
        }
        // Empty Sources sums to 0, so it passes only when CreditMinor is 0; two sources crediting
        // 400 and 600 match a CreditMinor of 1000.
        return sourceTotal == CreditMinor;
    }

    /// <summary>
    /// Divides by 100 for every currency, so 1999 gives "USD 19.99"; the decimal separator follows
    /// the current culture.
    /// </summary>
    public string Amount(int minor) => Currency + " " + (minor / 100m).ToString("0.00", System.Globalization.CultureInfo.CurrentCulture);
    /// <summary>
    /// Null fails. The pattern is grouped and anchored, so an alternation must cover the whole
    /// string, and \z rejects a trailing newline.
    /// </summary>
    internal static bool Match(string? value, string pattern) => value != null && Regex.IsMatch(value, @"\A(?:" + pattern + @")\z", RegexOptions.CultureInvariant | RegexOptions.NonBacktracking);
    /// <summary>
    /// Checked in order: ultra v2, pro v2, then pro v1. For example, "pro.annual.cn.v2" yields
    /// "membership.pro.v2", and an unmatched or null plan yields null.
    /// </summary>
    internal static string? ExpectedBenefit(string plan) => Match(plan, @"ultra\.(monthly|quarterly|annual)\.(global|cn)\.v2") ? "membership.ultra.v2" : Match(plan, @"pro\.(monthly|quarterly|annual)\.(global|cn)\.v2") ? "membership.pro.v2" : Match(plan, @"pro\.(monthly|quarterly|annual)\.(global|cn)\.v1") ? "capture.pro" : null;
}

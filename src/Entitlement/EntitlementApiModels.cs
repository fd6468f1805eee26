/*
 * Immutable records that System.Text.Json fills from a membership plan catalog payload: one
 * response holding version, currency and policy metadata, plus a list of per-plan entries. Every
 * JSON key is bound through JsonPropertyName, so C# member names can change freely, but editing a
 * key string stops that field from binding.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

/// <summary>
/// Members after Plans have defaults, so a payload that omits them still deserializes through this
/// constructor. An absent TrialPolicy or PromotionPolicy stays a default JsonElement whose
/// ValueKind is Undefined, and absent revisions read as 0 or null.
/// </summary>
internal sealed record MembershipPlanCatalogResponse(
    [property: JsonPropertyName("version")] int Version,
    [property: JsonPropertyName("currency")] string Currency,
    [property: JsonPropertyName("plans")] IReadOnlyList<MembershipPlanCatalogItem> Plans,
    [property: JsonPropertyName("trial_policy")] System.Text.Json.JsonElement TrialPolicy = default,
    [property: JsonPropertyName("promotion_policy")] System.Text.Json.JsonElement PromotionPolicy = default,
    [property: JsonPropertyName("schema_version")] int SchemaVersion = 0,
    [property: JsonPropertyName("policy_id")] string? PolicyId = null,
    [property: JsonPropertyName("policy_revision")] int PolicyRevision = 0,
    [property: JsonPropertyName("policy_sha256")] string? PolicySha256 = null,
    [property: JsonPropertyName("catalog_region")] string? CatalogRegion = null,
    [property: JsonPropertyName("pricebook_revision")] int? PricebookRevision = null,
    [property: JsonPropertyName("pricebook_sha256")] string? PricebookSha256 = null);

/// <summary>
/// The amounts are kept as strings and CheckoutQuotes stays a raw JsonElement, so any parsing is
/// left to callers. Trailing members fall back to null, 0 or false when absent, so
/// CheckoutAvailable reads false unless the payload sets it.
/// </summary>
internal sealed record MembershipPlanCatalogItem(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("billing_period")] string BillingPeriod,
    [property: JsonPropertyName("currency")] string Currency,
    [property: JsonPropertyName("amount")] string Amount,
    [property: JsonPropertyName("regular_amount")] string RegularAmount,
    [property: JsonPropertyName("limited_discount_percent")] int LimitedDiscountPercent,
    [property: JsonPropertyName("cycle_savings_percent")] int? CycleSavingsPercent,
    [property: JsonPropertyName("recommended")] bool Recommended,
    [property: JsonPropertyName("checkout_quotes")] System.Text.Json.JsonElement CheckoutQuotes,
    [property: JsonPropertyName("checkout_provider")] string? CheckoutProvider = null,
    [property: JsonPropertyName("tier")] string? Tier = null,
    [property: JsonPropertyName("daily_amount")] string? DailyAmount = null,
    [property: JsonPropertyName("billing_mode")] string? BillingMode = null,
    [property: JsonPropertyName("duration_months")] int DurationMonths = 0,
    [property: JsonPropertyName("checkout_available")] bool CheckoutAvailable = false,
    [property: JsonPropertyName("price_source")] string? PriceSource = null,
    [property: JsonPropertyName("price_revision")] int? PriceRevision = null,
    [property: JsonPropertyName("price_sha256")] string? PriceSha256 = null);

/*
 * Defines two records that purchase-intent JSON payloads are deserialized into, one for creating
 * an intent and one for reading its status. Each property is bound to a snake_case JSON key
 * through JsonPropertyName. Every field except Ok is nullable, so a key missing from the payload
 * becomes null, while a missing "ok" leaves Ok at false.
 */
using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

/// <summary>
/// Result of creating an intent. ExpiresAt stays a raw string, so any date parsing is left to
/// whoever reads it.
/// </summary>
internal sealed record PurchaseIntentCreationResponse(
    [property: JsonPropertyName("ok")] bool Ok,
    [property: JsonPropertyName("intent_id")] string? IntentId,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("checkout_url")] string? CheckoutUrl,
    [property: JsonPropertyName("expires_at")] string? ExpiresAt,
    [property: JsonPropertyName("poll_after_ms")] int? PollAfterMilliseconds,
    [property: JsonPropertyName("request_trace_id")] string? RequestTraceId,
    [property: JsonPropertyName("intent_trace_id")] string? IntentTraceId);

/// <summary>
/// Result of a status read. Provider and EntitlementReceipt default to null, so code that builds
/// the record by position can leave them out. The receipt arrives as a nested
/// SignedPurchaseEntitlementReceipt object.
/// </summary>
internal sealed record PurchaseIntentStatusResponse(
    [property: JsonPropertyName("ok")] bool Ok,
    [property: JsonPropertyName("intent_id")] string? IntentId,
    [property: JsonPropertyName("account_id")] string? AccountId,
    [property: JsonPropertyName("region")] string? Region,
    [property: JsonPropertyName("plan_id")] string? PlanId,
    [property: JsonPropertyName("platform")] string? Platform,
    [property: JsonPropertyName("environment")] string? Environment,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("phase")] string? Phase,
    [property: JsonPropertyName("transaction_id")] string? TransactionId,
    [property: JsonPropertyName("transaction_status")] string? TransactionStatus,
    [property: JsonPropertyName("expires_at")] string? ExpiresAt,
    [property: JsonPropertyName("poll_after_ms")] int? PollAfterMilliseconds,
    [property: JsonPropertyName("request_trace_id")] string? RequestTraceId,
    [property: JsonPropertyName("intent_trace_id")] string? IntentTraceId,
    [property: JsonPropertyName("provider")] string? Provider = null,
    [property: JsonPropertyName("entitlement_receipt")] SignedPurchaseEntitlementReceipt? EntitlementReceipt = null);

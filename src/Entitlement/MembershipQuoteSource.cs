/*
 * Record deserialized with System.Text.Json; each property must be present under its snake_case
 * name or deserialization fails, with amounts as integer minor units and validity bounds kept as
 * strings.
 */
using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

public sealed record MembershipQuoteSource
{
    [JsonRequired][JsonPropertyName("grant_id")] public required string GrantId { get; init; }
    [JsonRequired][JsonPropertyName("net_paid_minor")] public required int NetPaidMinor { get; init; }
    [JsonRequired][JsonPropertyName("available_minor")] public required int AvailableMinor { get; init; }
    [JsonRequired][JsonPropertyName("credited_minor")] public required int CreditedMinor { get; init; }
    [JsonRequired][JsonPropertyName("valid_from")] public required string ValidFrom { get; init; }
    [JsonRequired][JsonPropertyName("valid_until")] public required string ValidUntil { get; init; }
}

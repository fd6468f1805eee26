using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

/// <summary>
/// 权益来源。
/// </summary>
public sealed record MembershipSource(
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("display_name")] string? DisplayName);

using System.Text.Json.Serialization;

namespace SelvoNor.Entitlement;

/// <summary>
/// 当前订阅方案。
/// </summary>
public sealed record MembershipPlan(
    [property: JsonPropertyName("plan_id")] string PlanId,
    [property: JsonPropertyName("display_name")] string? DisplayName,
    [property: JsonPropertyName("billing_period")] string BillingPeriod);

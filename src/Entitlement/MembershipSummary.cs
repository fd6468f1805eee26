using System.Text.Json.Serialization;
using System.Text.Json;

namespace SelvoNor.Entitlement
{
    /// <summary>服务端返回的会员聚合摘要。</summary>
    /// <param name="EffectiveTier">完整生效层级。</param>
    /// <param name="Status">服务端返回的会员状态。</param>
    /// <param name="Plan">服务端返回的套餐。</param>
    /// <param name="Source">服务端返回的权益来源。</param>
    /// <param name="StartedAt">会员开始时间。</param>
    /// <param name="RenewsAt">订阅下一计费/续费时间。</param>
    /// <param name="ValidUntil">付费周期结束时间。</param>
    /// <param name="WillRenew">是否在续费日继续扣款；null表示服务端未提供。</param>
    /// <param name="ManagementUrl">服务端返回的会员管理地址。</param>
    /// <param name="LastVerifiedAt">最近服务端验证时间。</param>
    /// <param name="EntitlementRevision">服务端权益修订号，null表示服务端未提供。</param>
    public sealed record MembershipSummary(
        [property: JsonPropertyName("effective_tier")] string EffectiveTier,
        [property: JsonPropertyName("status")] string Status,
        [property: JsonPropertyName("plan")] MembershipPlan Plan,
        [property: JsonPropertyName("source")] MembershipSource Source,
        [property: JsonPropertyName("started_at")] string? StartedAt,
        [property: JsonPropertyName("renews_at")] string? RenewsAt,
        [property: JsonPropertyName("valid_until")] string? ValidUntil,
        [property: JsonPropertyName("will_renew")] bool? WillRenew,
        [property: JsonPropertyName("management_url")] string? ManagementUrl,
        [property: JsonPropertyName("last_verified_at")] string? LastVerifiedAt,
        [property: JsonPropertyName("entitlement_revision")] int? EntitlementRevision);

    /// <summary>服务端刷新会员摘要的结果。CanApplyPlanDisplayName=false表示会员状态已更新但套餐展示名仍未同步。IsCurrent=false表示该响应已过时。</summary>
    public sealed record MembershipSummaryRefreshResult(
        MembershipSummary Summary,
        bool CanApplyPlanDisplayName,
        bool EntitlementSyncPending,
        bool IsCurrent = true);
}

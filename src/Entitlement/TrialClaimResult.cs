namespace SelvoNor.Entitlement;

/// <summary>
/// 试用领取结果。
/// </summary>
public sealed record TrialClaimResult(
    bool Claimed,
    bool AlreadyClaimed,
    string StartedAt,
    string ExpiresAt);

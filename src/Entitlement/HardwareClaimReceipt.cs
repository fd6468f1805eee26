using System;

namespace SelvoNor.Entitlement
{
    /// <summary>已确认硬件权益入账的账号回执。</summary>
    public sealed record HardwareClaimReceipt(string AccountId,
                                              string GrantId,
                                              bool AlreadyClaimed = false,
                                              DateTimeOffset? EffectiveProUntil = null);
}

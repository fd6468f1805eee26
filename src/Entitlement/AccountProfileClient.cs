using SelvoNor.CoreLogic;

namespace SelvoNor.Entitlement;

/// <summary>
/// Stand-in for the account service client (profile, avatar, membership plans and summary,
/// trial, purchase intents, hardware claims, referral). No account service is reachable from
/// this build: every request fails as a network error, so nothing is granted, bought or claimed;
/// the referral campaign reads as unknown (closed).
/// </summary>
public sealed class AccountProfileClient
{
    private string _baseUrl;

    public AccountProfileClient(AccountEndpoint endpoint)
    {
        _baseUrl = endpoint.ApiBaseUri.GetLeftPart(UriPartial.Authority);
    }

    public void Reconfigure(string baseUrl) => _baseUrl = baseUrl;

    private Task<T> Unavailable<T>(string operation) =>
        Task.FromException<T>(new AccountException(
            AccountErrorKind.Network,
            "ACCOUNT_SERVICE_UNAVAILABLE",
            $"account service is not reachable ({operation} at {_baseUrl})"));

    public Task<AccountProfile> GetProfileAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        Unavailable<AccountProfile>("profile");

    public Task<AccountProfile> UpdateAvatarAsync(byte[] imageBytes, IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        Unavailable<AccountProfile>("avatar upload");

    public Task<AccountProfile> ResetAvatarAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        Unavailable<AccountProfile>("avatar reset");

    public Task<AccountProfile> SelectAvatarPresetAsync(string presetId, IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        Unavailable<AccountProfile>("avatar preset");

    public Task<IReadOnlyList<AvatarPreset>> GetAvatarPresetsAsync(CancellationToken cancellationToken) =>
        Unavailable<IReadOnlyList<AvatarPreset>>("avatar presets");

    public Task<MembershipSummary> GetMembershipSummaryAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken, bool verifiedLease) =>
        Unavailable<MembershipSummary>("membership summary");

    public Task<IReadOnlyList<ProPlanOption>> GetMembershipPlansAsync(AccountRegion region, CancellationToken cancellationToken, bool windowsOnly) =>
        Unavailable<IReadOnlyList<ProPlanOption>>("membership plans");

    public Task<WindowsPublishedMembershipPolicy> GetPublishedMembershipPolicyAsync(CancellationToken cancellationToken) =>
        Unavailable<WindowsPublishedMembershipPolicy>("membership policy");

    public Task<RegistrationTrialPolicy> GetTrialPolicyAsync(CancellationToken cancellationToken) =>
        Unavailable<RegistrationTrialPolicy>("trial policy");

    public Task<AccountTrialStatus> GetTrialStatusAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        Unavailable<AccountTrialStatus>("trial status");

    public Task<MembershipPurchaseQuote> GetMembershipPurchaseQuoteAsync(string planId, IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        Unavailable<MembershipPurchaseQuote>("purchase quote");

    public Task<PurchaseIntentCreation> CreatePurchaseIntentAsync(
        string planId,
        IAccessTokenProvider tokens,
        string returnNonce,
        string idempotencyKey,
        string platform,
        CancellationToken cancellationToken,
        string quoteId,
        Action reservationSave) =>
        Unavailable<PurchaseIntentCreation>("purchase intent");

    public Task<PurchaseIntentStatus> GetPurchaseIntentStatusAsync(string intentId, IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        Unavailable<PurchaseIntentStatus>("purchase status");

    public Task<HardwareClaimReceipt> ClaimHardwareMembershipAsync(string code, string accessToken, CancellationToken cancellationToken) =>
        Unavailable<HardwareClaimReceipt>("hardware claim");

    /// <summary>The campaign config cannot be read: null, which keeps the referral entry closed.</summary>
    public Task<bool?> GetCaptureReferralConfigAsync(CancellationToken cancellationToken) =>
        Task.FromResult<bool?>(null);

    public Task<CaptureReferralSummary?> GetMyCaptureReferralAsync(IAccessTokenProvider tokens, CancellationToken cancellationToken) =>
        Unavailable<CaptureReferralSummary?>("referral summary");
}

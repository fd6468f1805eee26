namespace SelvoNor.Entitlement;

/// <summary>
/// An authorization code issued to this app, with the state it was issued for and, when the server
/// names them, the issuer and the owning account's home region and id.
/// </summary>
public sealed record NativeOAuthAuthorization(
    string Code,
    string State,
    string? Issuer,
    string? HomeRegion,
    string? AccountId)
{
    /// <summary>
    /// The endpoint the code must be exchanged at: the current one unless the server names another
    /// home region, which is then resolved through the configured resolver.
    /// </summary>
    public AccountEndpoint ResolveEndpoint(AccountEndpoint current, AccountEndpointResolver? resolver)
    {
        if (AccountId is not null && !CanonicalAccountId.IsValid(AccountId))
        {
            throw new AccountException(AccountErrorKind.InvalidRequest, "INVALID_ACCOUNT_ID", "authorization account_id is not canonical");
        }
        if (string.IsNullOrEmpty(HomeRegion))
        {
            return current;
        }
        AccountRegion region = HomeRegion switch
        {
            "global" => AccountRegion.Global,
            "cn" => AccountRegion.Cn,
            _ => throw new AccountException(AccountErrorKind.RegionMismatch, "AUTH_REGION_MISMATCH", "unknown home region")
        };
        if (region == current.Region)
        {
            return current;
        }
        if (resolver is null)
        {
            throw new AccountException(AccountErrorKind.RegionMismatch, "AUTH_REGION_MISMATCH", "account home region is not configured");
        }
        try
        {
            return resolver.Resolve(region);
        }
        catch (InvalidOperationException)
        {
            throw new AccountException(AccountErrorKind.RegionMismatch, "AUTH_REGION_MISMATCH", "account home region is not configured");
        }
    }
}

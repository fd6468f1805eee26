/*
 * Holds the refresh token together with the account, region and endpoint that identify its
 * session.
 */
namespace SelvoNor.Entitlement;

public sealed record StoredAccountCredential(
    string RefreshToken,
    string AccountId,
    AccountRegion Region,
    string EndpointAuthority);

namespace SelvoNor.Entitlement;

/// <summary>
/// What the sign-in page hands back to the loopback redirect: the authorization code, the redirect
/// URI it was sent to, and the owner's home region and account id when the server names them.
/// </summary>
public sealed record BrowserCallback(
    string Code,
    string RedirectUri,
    string? HomeRegion = null,
    string? AccountId = null);

namespace SelvoNor.Entitlement;

/// <summary>
/// An access token kept for one account together with the time it stops being valid.
/// </summary>
public sealed record CachedAccessToken(string AccessToken, DateTimeOffset ExpiresAt);

/*
 * Builds account endpoints from assembly metadata and checks that saved credentials still fit
 * them. FromAssembly reads metadata keys to choose a default region (explicit value, then
 * language, then OS country) and to build an AccountEndpointResolver; malformed values throw
 * InvalidOperationException. ResolveStoredEndpoint takes the region from the stored credential
 * when one exists, and otherwise the default. It then throws RegionMismatch if the stored region
 * or authority disagrees with the resolved endpoint. InMemoryTokenStore keeps one credential, one
 * access token, one rotation nonce and one logout tombstone in plain fields.
 */
using System.Reflection;

namespace SelvoNor.Entitlement;

/// <summary>
/// EndpointAuthority holds the absolute API base URI text that Save records; ValidateStoredEndpoint
/// compares it later.
/// </summary>
public sealed record StoredAccountCredential(
    string RefreshToken,
    string AccountId,
    AccountRegion Region,
    string EndpointAuthority);

public static class CanonicalAccountId
{
    /// <summary>
    /// Accepts only the canonical lower-case hyphenated "D" form: the value must parse and then
    /// match its own re-formatted text exactly. Upper-case hex digits fail because ToString("D")
    /// writes lower case, and braces fail ParseExact "D".
    /// </summary>
    public static bool IsValid(string? value) =>
        value is not null &&
        Guid.TryParseExact(value, "D", out var guid) &&
        string.Equals(value, guid.ToString("D"), StringComparison.Ordinal);
}

public static class AccountEndpointConfiguration
{
    public static (AccountRegion DefaultRegion, AccountEndpointResolver Resolver) FromAssembly(
        System.Reflection.Assembly assembly,
        string? preferredLanguage = null)
    {
        // ToDictionary throws ArgumentException if two metadata attributes share a key.
        var metadata = assembly.GetCustomAttributes<System.Reflection.AssemblyMetadataAttribute>()
            .ToDictionary(item => item.Key, item => item.Value, StringComparer.Ordinal);
        // A missing region key means "auto".
        var rawRegion = metadata.GetValueOrDefault("PririliaAccountRegion") ?? "auto";
        // A missing staging flag means false, but any text that bool.TryParse rejects throws here
        // rather than being read as false.
        if (!bool.TryParse(
                metadata.GetValueOrDefault("PririliaArtifactBoundLeaseStaging") ?? "false",
                out var artifactBoundStaging))
        {
            throw new InvalidOperationException("PririliaArtifactBoundLeaseStaging is invalid");
        }
        // A staging build must name the global region explicitly; "auto", "cn" or a missing value
        // all throw.
        if (artifactBoundStaging &&
            !string.Equals(rawRegion, "global", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException(
                "Artifact-bound staging builds must pin the Global region");
        }
        string? countryCode = null;
        // RegionInfo.CurrentRegion can throw ArgumentException. countryCode then stays null, which
        // resolves to Global under "auto" unless a language preference decides first.
        try { countryCode = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName; }
        catch (ArgumentException) { }
        var defaultRegion = ResolveConfiguredRegion(rawRegion, countryCode, preferredLanguage);
        // An absent or whitespace host value passes null to the resolver, while a present value
        // that is not an absolute URI throws through valid.
        var globalHost = metadata.TryGetValue("PririliaGlobalAccountAPIBaseURL", out var rawGlobalHost) &&
            !string.IsNullOrWhiteSpace(rawGlobalHost)
                ? valid(rawGlobalHost, "PririliaGlobalAccountAPIBaseURL")
                : null;
        var cnHost = metadata.TryGetValue("PririliaCNAccountAPIBaseURL", out var rawCnHost) &&
            !string.IsNullOrWhiteSpace(rawCnHost)
                ? valid(rawCnHost, "PririliaCNAccountAPIBaseURL")
                : null;
        // Here CN endpoints are never allowed in debug, whatever the metadata says.
        return (defaultRegion, new AccountEndpointResolver(
            globalHost,
            cnHost,
            allowCnInDebug: false,
            artifactBoundLeaseStaging: artifactBoundStaging));
        static Uri valid(string raw, string key) => Uri.TryCreate(raw, UriKind.Absolute, out var uri)
            ? uri
            : throw new InvalidOperationException(key + " is invalid");
    }

    /// <summary>
    /// Order: explicit "cn" or "global" (any case) wins. A blank value or "auto" then uses the
    /// language preference, then the country code. Anything else throws. Examples:
    /// ("auto","US","zh-Hans") gives Cn; ("AUTO","CN","en") gives Global because the language is
    /// checked first; ("auto","CN",null) gives Cn.
    /// </summary>
    public static AccountRegion ResolveConfiguredRegion(
        string? rawRegion,
        string? countryCode,
        string? preferredLanguage = null)
    {
        if (string.Equals(rawRegion, "cn", StringComparison.OrdinalIgnoreCase))
        {
            return AccountRegion.Cn;
        }
        if (string.Equals(rawRegion, "global", StringComparison.OrdinalIgnoreCase))
        {
            return AccountRegion.Global;
        }
        if (string.IsNullOrWhiteSpace(rawRegion) ||
            string.Equals(rawRegion, "auto", StringComparison.OrdinalIgnoreCase))
        {
            // A language of "auto" counts as no preference and falls through to the country check.
            if (!string.IsNullOrWhiteSpace(preferredLanguage) &&
                !string.Equals(preferredLanguage, "auto", StringComparison.OrdinalIgnoreCase))
            {
                return preferredLanguage.StartsWith(
                    "zh",
                    StringComparison.OrdinalIgnoreCase)
                    ? AccountRegion.Cn
                    : AccountRegion.Global;
            }
            return string.Equals(countryCode, "CN", StringComparison.OrdinalIgnoreCase)
                ? AccountRegion.Cn
                : AccountRegion.Global;
        }
        throw new InvalidOperationException("PririliaAccountRegion must be auto, global or cn");
    }

    public static void ValidateStoredEndpoint(
        StoredAccountCredential stored,
        AccountEndpoint endpoint)
    {
        // && binds tighter than ||, so a region mismatch always throws. The authority is compared
        // only when one was stored, ignoring trailing '/' and letter case, so values differing
        // only by a final slash or by case still match.
        if (stored.Region != endpoint.Region ||
            !string.IsNullOrEmpty(stored.EndpointAuthority) &&
            !string.Equals(
                stored.EndpointAuthority.TrimEnd('/'),
                endpoint.ApiBaseUri.AbsoluteUri.TrimEnd('/'),
                StringComparison.OrdinalIgnoreCase))
        {
            throw new AccountException(
                AccountErrorKind.RegionMismatch,
                "AUTH_REGION_MISMATCH",
                "stored account route does not match configured endpoint");
        }
    }

    public static AccountEndpoint ResolveStoredEndpoint(
        ITokenStore store,
        AccountEndpointResolver resolver,
        AccountRegion defaultRegion = AccountRegion.Global) =>
        ResolveStoredEndpoint(store.Load(), resolver, defaultRegion);

    public static AccountEndpoint ResolveStoredEndpoint(
        StoredAccountCredential? stored,
        AccountEndpointResolver resolver,
        AccountRegion defaultRegion = AccountRegion.Global)
    {
        // A stored credential's region takes priority over defaultRegion, so a saved login keeps
        // its region even if the configuration's default changes; the check below then throws if
        // the route no longer fits.
        var endpoint = resolver.Resolve(stored?.Region ?? defaultRegion);
        if (stored is not null)
        {
            ValidateStoredEndpoint(stored, endpoint);
        }
        return endpoint;
    }
}

/// <summary>
/// Keeps state only in fields for the object's lifetime, one slot per kind of value, so each save
/// replaces the previous one.
/// </summary>
public sealed class InMemoryTokenStore : ITokenStore
{
    private StoredAccountCredential? _stored;
    private StoredAccountCredential? _logoutPendingCredential;
    private bool _logoutPending;
    /// <summary>
    /// The cached access token is tagged with its account id, so LoadAccessToken for any other id
    /// returns null instead of another account's token.
    /// </summary>
    private (string AccountId, CachedAccessToken Token)? _access;
    /// <summary>
    /// The nonce is tied to the refresh token it was saved with; LoadRotationNonce returns it only
    /// for that same token.
    /// </summary>
    private (string RefreshToken, string Nonce)? _rotationNonce;

    public string? LoadRotationNonce(string refreshToken) =>
        _rotationNonce is { } value && string.Equals(
            value.RefreshToken,
            refreshToken,
            StringComparison.Ordinal)
            ? value.Nonce
            : null;

    public void SaveRotationNonce(string refreshToken, string nonce)
    {
        _rotationNonce = (refreshToken, nonce);
    }

    public void SaveAccessToken(string accountId, string accessToken, DateTimeOffset expiresAt)
    {
        _access = (accountId, new CachedAccessToken(accessToken, expiresAt));
    }

    public CachedAccessToken? LoadAccessToken(string accountId) =>
        _access is { } value && string.Equals(value.AccountId, accountId, StringComparison.Ordinal)
            ? value.Token
            : null;
    public void Save(string refreshToken, string accountId, AccountEndpoint endpoint)
    {
        _stored = new StoredAccountCredential(
            refreshToken,
            accountId,
            endpoint.Region,
            endpoint.ApiBaseUri.AbsoluteUri);
        // A new credential drops the old rotation nonce and any pending logout tombstone; the
        // cached access token stays, still guarded by its account id.
        _rotationNonce = null;
        _logoutPending = false;
        _logoutPendingCredential = null;
    }

    public StoredAccountCredential? Load() => _stored;

    /// <summary>
    /// Clear leaves the logout tombstone as it is, so a pending logout stays visible after the
    /// credential is removed.
    /// </summary>
    public void Clear()
    {
        _stored = null;
        _access = null;
        _rotationNonce = null;
    }

    /// <summary>
    /// The tombstone drops the cached access token but keeps the stored credential.
    /// </summary>
    public void WriteLogoutTombstone(StoredAccountCredential credential)
    {
        _access = null;
        _logoutPending = true;
        _logoutPendingCredential = credential;
    }

    public bool IsLogoutPending(StoredAccountCredential credential)
    {
        // With a null recorded or given credential, any pending logout matches. Otherwise the
        // records must be equal by value, field by field.
        return _logoutPending &&
            (_logoutPendingCredential is null || credential is null ||
                _logoutPendingCredential == credential);
    }

    public void ClearLogoutTombstone(StoredAccountCredential credential)
    {
        // Only the credential the tombstone was written for can clear it; other calls leave it
        // pending.
        if (!_logoutPending || _logoutPendingCredential != credential)
        {
            return;
        }

        _logoutPending = false;
        _logoutPendingCredential = null;
    }
}

using System;

namespace SelvoNor.Entitlement;

/// <summary>A Store account resolution endpoint pinned to one region.</summary>
public sealed record AccountEndpoint(AccountRegion Region, Uri ApiBaseUri)
{
    /// <summary>
    /// Any region other than Cn maps to "global".
    /// </summary>
    public string ExpectedLeaseRegion => Region == AccountRegion.Cn ? "cn" : "global";
}

/// <summary>
/// Converts an account region into a concrete CN/global Store API endpoint.
/// Library code never falls back from CN to global because that would cross
/// signing domains.
/// </summary>
public sealed class AccountEndpointResolver
{
    public static readonly Uri GlobalApiBaseUri = new("https://store.capture-vendor.example/wp-json/store/v1");

    public static readonly Uri ArtifactBoundStagingApiBaseUri =
        new("https://staging-store.capture-vendor-staging.example/wp-json/store/v1");

    private readonly Uri _global;
    private readonly Uri? _cn;
    private readonly bool _allowCnInDebug;

    /// <summary>
    /// True only for a build that uses the exact artifact-bound staging
    /// endpoint. This flag and that endpoint must be set together.
    /// </summary>
    public bool ArtifactBoundLeaseStaging { get; }

    public AccountEndpointResolver(
        Uri? globalApiBaseUri = null,
        Uri? cnApiBaseUri = null,
        bool allowCnInDebug = false,
        bool artifactBoundLeaseStaging = false)
    {
        _global = globalApiBaseUri ?? GlobalApiBaseUri;
        _cn = cnApiBaseUri;
        _allowCnInDebug = allowCnInDebug;
        ArtifactBoundLeaseStaging = artifactBoundLeaseStaging;

        ValidateEndpoint(AccountRegion.Global, _global);
        // This fails in both directions. The staging URL without the flag is rejected, and so is
        // the flag with any other URL.
        if (ArtifactBoundLeaseEndpointPolicy.RequiresForEndpoint(_global.AbsoluteUri)
            != artifactBoundLeaseStaging)
        {
            throw new InvalidOperationException(
                "Exact artifact-bound staging endpoint and build mode must be enabled together");
        }

        // A missing CN endpoint is allowed here. Resolve fails only when CN is actually requested.
        if (_cn is not null) ValidateEndpoint(AccountRegion.Cn, _cn);
    }

    public AccountEndpoint Resolve(AccountRegion region)
    {
        // There is deliberately no fallback to the global endpoint when CN is unset.
        Uri uri = region == AccountRegion.Cn
            ? _cn ?? throw new InvalidOperationException("CN account endpoint is not configured")
            : _global;
        // The endpoint is validated again on each resolve, so every returned endpoint passes the
        // same checks.
        ValidateEndpoint(region, uri);
        return new AccountEndpoint(region, uri);
    }

    internal static void ValidateEndpoint(AccountRegion region, Uri uri)
    {
        // Relative URIs, non-HTTPS schemes and embedded credentials are all rejected before any
        // host check.
        if (!uri.IsAbsoluteUri ||
            uri.Scheme != Uri.UriSchemeHttps ||
            !string.IsNullOrEmpty(uri.UserInfo))
        {
            throw new InvalidOperationException("Account endpoint must be a valid HTTPS URL");
        }

        // The leading dot in the suffix admits real subdomains only. A host such as
        // "xcapture-vendor-cn.example" is still rejected.
        if (region == AccountRegion.Cn &&
            !string.Equals(uri.Host, "capture-vendor-cn.example", StringComparison.OrdinalIgnoreCase) &&
            !uri.Host.EndsWith(".capture-vendor-cn.example", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("CN account endpoint must be hosted on capture-vendor-cn.example");
        }
    }
}
